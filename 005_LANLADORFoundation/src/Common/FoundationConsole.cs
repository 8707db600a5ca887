using LANLADOR.Foundation.Common;
using System;

namespace LANLADOR.Foundation.Common {

	public class FoundationConsole
	{
		private readonly FoundationPipe _pipe;
		private OnLineReceived _lineReceivedCallback;

		public FoundationConsole(FoundationPipe pipe)
		{
			_pipe = pipe;
			// Bytes are read as raw UTF-16 chars in machine byte order, matching WriteLine. An odd
			// trailing byte is dropped.
			_pipe.SetOnDataReceived((sourceAddress, sourcePort, bytes) =>
			{
				// We can convert the bytes back into a string.
				char[] chars = new char[bytes.Length / sizeof(char)];
				
				Buffer.BlockCopy(bytes, 0, chars,
					0, chars.Length * sizeof(char));

				if (_lineReceivedCallback == null) return;

				string line = new string(chars);
				
				// rarely the data might contain more than one new line feed, 
				// we can use that in the string conversion and see if we need
				// to split these chunks up..
				string[] lines = line.Split('\n');
				foreach (string l in lines)
				{
					_lineReceivedCallback(l);
				}
			});
		}

		/// <summary>
		/// Writes a line to the connected device
		/// </summary>
		/// <param name="line"></param>
		public void WriteLine(string line)
		{
			// Convert the character array back into the byte array.
			byte[] bytes = new byte[line.Length * sizeof(char)];
			
			// BlockCopy uses byte sizes, so we pass the number of bytes to copy.
			Buffer.BlockCopy(line.ToCharArray(), 0, bytes, 
				0, bytes.Length);

			// Write the bytes to the pipe.
			_pipe.WriteData(bytes);
		}

		/// <summary>
		/// Set a callback listener for any line received events on the console
		/// </summary>
		/// <param name="onLineReceived">The OnLineReceived delegate</param>
		public void SetOnLineReceived(OnLineReceived onLineReceived)
		{
			_lineReceivedCallback = onLineReceived;
		}
	}
}
