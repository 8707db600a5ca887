using System;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Splits one byte array into fixed-size chunks for sending a package in pieces.
    /// </summary>
    public class ByteArrayDecomposer
    {
        private readonly byte[] _fullData;

        public ByteArrayDecomposer(byte[] fullData)
		{
			// The field is set before the null check, but the throw still stops construction.
			_fullData = fullData;
            if (fullData == null)
            {
                throw new System.NullReferenceException();
            }
		}

		public int CompoentCountForSize(int size)
		{
            // Rounds up so the last partial chunk is counted, for example 10 bytes at size 4 gives
            // 3.
            return (_fullData.Length + size - 1) / size;
		}

		public int SizeForComponentCount(int componentCount)
		{
            // Divides by componentCount rounding up, so the data fits in that many chunks. For
            // example 10 bytes with a count of 3 gives 4.
            return (_fullData.Length + componentCount - 1) / componentCount;
		}

		public byte[] Get(int startLocation, int size)
		{
            if (startLocation >= _fullData.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // The last chunk is clipped to the bytes left, for example start 8 and size 4 on 10
            // bytes gives 2.
            int sizeToGrab = (startLocation + size) > _fullData.Length ? _fullData.Length - startLocation : size;

            byte[] returnByteArray = new byte[sizeToGrab];

            int currentByteArrayIndex = 0;
            int currentfullArrayIndex = startLocation;
            while(currentfullArrayIndex < startLocation + size && currentfullArrayIndex < _fullData.Length)
            {
                returnByteArray[currentByteArrayIndex] = _fullData[currentfullArrayIndex];
                currentfullArrayIndex++;
                currentByteArrayIndex++;
            }
            return returnByteArray;
		}
    }
}
