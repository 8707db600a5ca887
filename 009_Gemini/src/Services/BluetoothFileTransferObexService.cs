using Java.Util;

namespace Gemini.Services
{
	/// <summary>
	/// Receives files pushed over Bluetooth (the OBEX object push profile) while registered; the
	/// inspection probe sends its images this way.
	/// </summary>
	public class BluetoothFileTransferObexService
	{
		// The Bluetooth service class of OBEX object push.
		private static readonly UUID OBEX_OBJECT_PUSH = UUID.FromString("00001105-0000-1000-8000-00805f9b34fb");

		private AcceptThread _acceptThread;

		/// <summary>
		/// A second call while registered keeps the listener that runs.
		/// </summary>
		public void RegisterIntent()
		{
			if (_acceptThread == null)
			{
				_acceptThread = new AcceptThread();
			}
			_acceptThread.InitializeAndRun(OBEX_OBJECT_PUSH);
		}

		public void UnregisterIntent()
		{
			if (_acceptThread != null)
			{
				_acceptThread.Cancel();
				_acceptThread = null;
			}
		}
	}
}
