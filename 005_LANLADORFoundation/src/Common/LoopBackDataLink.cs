/*
 * Delivers written bytes straight back to its own received listener, so a pipe can talk to itself
 * without a network. Writes made before Start are queued and replayed in order when Start runs.
 * Stop calls the closed listener and begins a fresh queue.
 */
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// A loop back data link helper class.
	/// </summary>
	public class LoopBackDataLink : FoundationDataLink
	{
		private OnDataReceivedListener _received;
		private OnDataLinkClosedListener _closed;
		/// <summary>
		/// Holds writes made while stopped. Start sets it to null after flushing, and Stop
		/// recreates it.
		/// </summary>
		private List<byte[]> buffer;
		private bool started;

		/// <summary>
		/// Initializes a new instance of the <see cref="LANLADOR.Foundation.Common.LoopBackDataLink"/> class.
		/// </summary>
		public LoopBackDataLink()
		{
			buffer = new List<byte[]>();
			started = false;
		}

		/// <summary>
		/// Sets the on data received listener.
		/// </summary>
		/// <param name="received">Listener</param>
		public override void SetOnDataReceivedListener(OnDataReceivedListener received)
		{
			this._received = received;
		}

		/// <summary>
		/// Writes the data.
		/// </summary>
		/// <param name="data">Data</param>
		public override void WriteData(byte[] data)
		{
			// While started, data reaches the listener synchronously on the writer's thread. If no
			// listener is set, the data is dropped.
			if (started) {
				if (_received != null) {
					_received (data);
				}
			} else {
				buffer.Add (data);
			}
		}

		/// <summary>
		/// Sets the on data link closed listener.
		/// </summary>
		/// <param name="listener">Listener</param>
		public override void SetOnDataLinkClosedListener(OnDataLinkClosedListener listener)
		{
			this._closed = listener;
		}

		/// <summary>
		/// Invokes the on data received listener.
		/// </summary>
		public override void Start()
		{
			started = true;

			for (int i = 0; i < buffer.Count; i++) 
			{
				// Set the received listener before Start whenever writes may be queued, because
				// this replay calls it without a null check.
				_received (buffer [i]);
			}

			buffer = null;
		}

		/// <summary>
		/// Invokes the on data link closed listener.
		/// </summary>
		public override void Stop()
		{
			if (_closed != null) {
				_closed ();
			}

			started = false;
			buffer = new List<byte[]>();
		}
	}
}
