/*
 * Sends and receives length-prefixed byte messages over an already connected Bluetooth socket.
 * Each frame is a four-byte little-endian length followed by that many payload bytes. WriteData
 * sends both parts under a lock. Start launches a thread that runs SafeRun, which loops in Run to
 * read frames and pass each payload to the data listener. When the loop ends, through an error, a
 * disconnection or Stop, the socket is closed and the closed listener is notified.
 */
using System;
using System.Threading;
using LANLADOR.Foundation.Common;
using Android.Bluetooth;
using Java.Lang;

namespace LANLADOR.Foundation.Android
{
	public class BluetoothDataLink : FoundationDataLink
	{
		private const int DEFAULT_MAX_DATA_SIZE = 10000;
		private const int LENGTH_SIZE = 4; //size of the packet length an integer

		private readonly BluetoothSocket _socket;

		private OnDataLinkClosedListener _closedCallback;
		private OnDataReceivedListener _dataListener;
		private System.Threading.Thread _readThread;
		private bool _isRunning;
		private int _maxDataSize;
		/// <summary>
		/// Serializes writers so that a length prefix and its payload are never interleaved with
		/// another frame; it also guards the check in Start against a second start.
		/// </summary>
		private object _lock;

		public BluetoothDataLink(BluetoothSocket socket)
		{
			if (!socket.IsConnected) //check if it is open
				throw new InvalidFoundationStateException("Socket must be opened.");

			_socket = socket;
			_maxDataSize = DEFAULT_MAX_DATA_SIZE;
			_lock = new object ();
			_isRunning = false;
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
			{
				throw new System.ArgumentNullException("data");
			}
			if (data.Length == 0)
			{
				throw new System.ArgumentException("Data must contain at least a single byte.");
			}

			lock (_lock)
			{
				// The length is always sent little-endian, with the bytes reversed on big-endian
				// hosts; for example, a 300-byte payload is preceded by 2C 01 00 00.
				byte[] lengthData = BitConverter.GetBytes (data.Length);
				if (!BitConverter.IsLittleEndian)
				{
					Array.Reverse (lengthData);
				}

				_socket.OutputStream.Write (lengthData, 0, lengthData.Length);

				if (Logger.GetLogger ().IsVerboseEnabled) 
				{
					using (StringBuilder b = new StringBuilder ()) 
					{
						b.Append ("Length Bytes Written: ");
						for (int n = 0; n < lengthData.Length; n++) 
						{
							b.Append (n);
							b.Append (" ");
						}
						Logger.GetLogger ().Verbose (b.ToString ());
					}
				}
				_socket.OutputStream.Write (data, 0, data.Length);
			}
		}

		/// <summary>
		/// Entry point of the read thread. Any exception from Run is logged rather than escaping
		/// the thread, including the IOException raised when the stream ends. The socket is then
		/// closed and the closed listener is called once and cleared.
		/// </summary>
		private void SafeRun()
		{
			try
			{
				Run ();
			}
			catch (System.Exception e)
			{
				Logger.GetLogger ().Error ("BluetoothDataLink exception: {0}", e);
			}

			_socket.Close ();

			if (_closedCallback != null)
			{
				_closedCallback.Invoke ();
				_closedCallback = null;
			}
		}

		/// <summary>
		/// A single Read may return fewer bytes than asked, so this loops until exactly length
		/// bytes are copied into buffer. A result of zero or less means the stream ended and
		/// throws, which ends the read loop.
		/// </summary>
		private void ReadBytes(int length, byte[] buffer)
		{
			byte[] reader = new byte[length];

			int totalReadBytes = 0;
			while (totalReadBytes != length)
			{
				int readBytesCount = _socket.InputStream.Read (reader, 0, length - totalReadBytes);
				// wait for all of the input.
				if (readBytesCount <= 0)
				{
					throw new Java.IO.IOException ("Stream closed.");
				}
				
				for (int n = 0; n < readBytesCount; n++)
				{
					buffer [totalReadBytes++] = reader [n];
				}
			}
		}

		private int ReadLength()
		{
			byte[] lengthBytes = new byte[LENGTH_SIZE];
			ReadBytes (LENGTH_SIZE, lengthBytes);

			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse (lengthBytes);
			}
			return (int)BitConverter.ToInt32 (lengthBytes, 0);
		}

		/// <summary>
		/// Drains an oversized payload in chunks of at most _maxDataSize so that the stream stays
		/// aligned on the next length prefix. For example, 25000 bytes are drained by reads of up
		/// to 10000, 10000 and 5000 bytes.
		/// </summary>
		private void ClearBytes(int length)
		{
			int readCount = length;	
			byte[] buffer = new byte[_maxDataSize];

			while (readCount > 0)
			{
				int amount = _socket.InputStream.Read (buffer, 0, readCount > _maxDataSize ? _maxDataSize : readCount);
				if (amount <= 0)
				{
					throw new Java.IO.IOException ("Stream closed.");
				}

				readCount -= amount;
			}
		}

		void Run ()
		{		
			byte[] buff = new byte[_maxDataSize];

			// The flags are checked only between frames; a read blocked in ReadLength ends when
			// Stop closes the socket.
			while (_socket.IsConnected && _isRunning)
			{
				int length = ReadLength ();

				if (length > _maxDataSize) //this is due to this being out of order. if some error exists we can simply clear and move on
				{
					ClearBytes (length);
					Logger.GetLogger ().Error ("BluetoothDataLink: Max packet size exceeded packet ignored: Max is {0} received {1}", _maxDataSize, length);
				}
				else if (length == 0)
				{
					Logger.GetLogger ().Error ("BluetoothDataLink: Empty packet detected");
				}
				else
				{
					ReadBytes (length, buff);

					if (_dataListener != null)
					{
						// The listener gets a fresh array of exactly length bytes, copied out of
						// the reused buffer so later frames cannot overwrite it.
						byte[] data = new byte[length];

						for (int i = 0; i < length; ++i)
						{
							data[i] = buff[i];
						}

						_dataListener.Invoke (data);
					}
					else
					{
						Logger.GetLogger ().Error ("Possible error. No one is tied to the data listener.");
					}
				}
			}
		}

		public override void Start ()
		{
			lock (_lock)
			{
				if (_isRunning)
				{
					throw new InvalidFoundationStateException ("Cant start the Bluetooth data link twice.");
				}
				_isRunning = true;
			}
			_readThread = new System.Threading.Thread (SafeRun);
			_readThread.Start ();
		}

		public override void Stop ()
		{
			if (!_isRunning)
			{
				Logger.GetLogger ().Verbose ("BluetoothDataLink is not running. Stop has been called.");
				return;
			}
			_isRunning = false;
			_socket.Close ();

			if (_closedCallback != null)
			{
				_closedCallback.Invoke ();
			}
		}
	}
}
