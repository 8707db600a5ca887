using System;

namespace Gemini.Shared
{
    /// <summary>
    /// Slices a byte array into pieces; the source array is held by reference, not copied.
    /// </summary>
    public class ByteArrayDecomposer
    {
        private readonly byte[] _fullData;

        public ByteArrayDecomposer(byte[] fullData)
        {
            _fullData = fullData;

            if (fullData == null)
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Rounds up so a trailing partial piece is counted: 10 bytes at size 4 gives 3.
        /// </summary>
        public int CompoentCountForSize(int size)
        {
            return (_fullData.Length + size - 1) / size;
        }

        /// <summary>
        /// Rounds up so the data fits in that many pieces: 10 bytes in 3 gives 4.
        /// </summary>
        public int SizeForComponentCount(int componentCount)
        {
            return (_fullData.Length + componentCount - 1) / componentCount;
        }

        /// <summary>
        /// A start at or past the end throws; a piece running past the end is truncated, so 10
        /// bytes from 8 with size 4 gives 2 bytes.
        /// </summary>
        public byte[] Get(int startLocation, int size)
        {
            if (startLocation >= _fullData.Length)
            {
                throw new IndexOutOfRangeException();
            }

            byte[] piece = new byte[startLocation + size > _fullData.Length ? _fullData.Length - startLocation : size];

            for (int i = startLocation, j = 0; i < startLocation + size && i < _fullData.Length; ++i, ++j)
            {
                piece[j] = this._fullData[i];
            }

            return piece;
        }
    }
}
