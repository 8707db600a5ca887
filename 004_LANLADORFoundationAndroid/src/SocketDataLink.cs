using System;
using System.IO;
using System.Net.Sockets;
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Android
{
	/// <summary>
	/// A data link over a connected stream socket (TCP or local), framed as BluetoothDataLink frames
	/// its packets: a 4-byte little-endian length, then that many payload bytes.
	/// </summary>
	public class SocketDataLink : FoundationDataLink
	{
		private const int DEFAULT_MAX_DATA_SIZE = 10000;
		private const int LENGTH_SIZE = 4;

		private readonly Socket _socket;
		private readonly NetworkStream _stream;
		private readonly object _lock = new object ();

		private OnDataLinkClosedListener _closedCallback;
		private OnDataReceivedListener _dataListener;
		private volatile bool _isRunning;

		public SocketDataLink(Socket socket)
		{
			if (socket == null || !socket.Connected)
				throw new InvalidFoundationStateException("Socket must be opened.");

			_socket = socket;
			_stream = new NetworkStream (socket, false);
		}

		public override void SetOnDataReceivedListener(OnDataReceivedListener received)
		{
			_dataListener = received;
		}

		public override void SetOnDataLinkClosedListener(OnDataLinkClosedListener listener)
		{
			_closedCallback = listener;
		}

		public override void WriteData(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (data.Length == 0)
				throw new ArgumentException("Data must contain at least a single byte.");

			byte[] packet = new byte[LENGTH_SIZE + data.Length];
			byte[] lengthData = BitConverter.GetBytes (data.Length);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse (lengthData);
			Buffer.BlockCopy (lengthData, 0, packet, 0, LENGTH_SIZE);
			Buffer.BlockCopy (data, 0, packet, LENGTH_SIZE, data.Length);

			lock (_lock)
			{
				_stream.Write (packet, 0, packet.Length);
			}
		}

		public override void Start()
		{
			lock (_lock)
			{
				if (_isRunning)
					throw new InvalidFoundationStateException ("Cant start the socket data link twice.");
				_isRunning = true;
			}
			var thread = new System.Threading.Thread (SafeRun) { IsBackground = true, Name = "SocketDataLink" };
			thread.Start ();
		}

		public override void Stop()
		{
			if (!_isRunning)
				return;
			_isRunning = false;
			_socket.Close ();
		}

		private void SafeRun()
		{
			try
			{
				byte[] lengthBytes = new byte[LENGTH_SIZE];
				while (_isRunning)
				{
					ReadBytes (lengthBytes, LENGTH_SIZE);
					if (!BitConverter.IsLittleEndian)
						Array.Reverse (lengthBytes);
					int length = BitConverter.ToInt32 (lengthBytes, 0);

					// An oversized or empty packet is dropped; its bytes are still read so the stream stays framed.
					if (length <= 0 || length > DEFAULT_MAX_DATA_SIZE)
					{
						if (length > 0)
							ReadBytes (new byte[length], length);
						Logger.GetLogger ().Error ("SocketDataLink: packet of {0} bytes ignored", length);
						continue;
					}

					byte[] data = new byte[length];
					ReadBytes (data, length);
					if (_dataListener != null)
						_dataListener.Invoke (data);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
				if (_isRunning)
					Logger.GetLogger ().Log ("SocketDataLink closed: {0}", e.Message);
			}

			_isRunning = false;
			_socket.Close ();

			var closed = _closedCallback;
			_closedCallback = null;
			if (closed != null)
				closed.Invoke ();
		}

		private void ReadBytes(byte[] buffer, int length)
		{
			int total = 0;
			while (total < length)
			{
				int read = _stream.Read (buffer, total, length - total);
				if (read <= 0)
					throw new IOException ("Stream closed.");
				total += read;
			}
		}
	}
}
