using System;

namespace Gemini.Shared
{

    /// <summary>
    /// Description: Methods to facillitiate serializing and deserializing.
    ///              This code was copied from ATDMobile with the class name changed to ByteArrayUtil
    /// </summary>
    /// <remarks></remarks>

    public abstract class ByteArrayUtil
    {

        #region CRCUpdate functions

        // @summary: These functions accept various data types as input, and update the outputted CRC.

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, UInt16 value)
        {
            // Update lower byte then upper byte.
            usnCRCValue = CRCUpdate(usnCRCValue, System.Convert.ToByte(value & 0xFF));
            // Low byte first. For example, 0x1234 feeds 0x34 and then 0x12.
            usnCRCValue = CRCUpdate(usnCRCValue, System.Convert.ToByte(value >> 8));
            return usnCRCValue;
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, byte[] buffer)
        {
            for (int i = 0; i <= buffer.Length - 1; i++)
            {
                usnCRCValue = CRCUpdate(usnCRCValue, buffer[i]);
            }

            return Convert.ToUInt16(usnCRCValue & 65535);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, byte[] buffer, int index, int count)
        {
            // Stops at the buffer end or after count bytes, whichever comes first; a count that
            // overruns the buffer is clipped silently.
            for (int i = index; i <= buffer.Length - 1; i++)
            {
                if (i >= (index + count))
                    break;
                usnCRCValue = CRCUpdate(usnCRCValue, buffer[i]);
            }

            return Convert.ToUInt16(usnCRCValue & 0xFFFF);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, char value)
        {

            int nValue = Convert.ToInt32(value);
            // Only one byte per char is hashed. Chars above 0xFF all map to 0xFF.
            if (nValue > 0xFF)
                nValue = 0xFF;
            else if (nValue < 0)
                nValue = 0;

            usnCRCValue = CRCUpdate(usnCRCValue, Convert.ToByte(nValue));
            return usnCRCValue;
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, char[] buffer)
        {
            for (int i = 0; i <= buffer.Length - 1; i++)
            {
                usnCRCValue = CRCUpdate(usnCRCValue, buffer[i]);
            }

            return Convert.ToUInt16(usnCRCValue & 65535);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, char[] buffer, int index, int count)
        {
            for (int i = index; i <= buffer.Length - 1; i++)
            {
                if (i >= index + count)
                    break;
                usnCRCValue = CRCUpdate(usnCRCValue, buffer[i]);
            }
            return Convert.ToUInt16(usnCRCValue & 65535);
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021 (4129), MSB first, with no reflection and no final
        /// XOR. The caller chooses the start value; here 0 is used.
        /// </summary>
        public static UInt16 CRCUpdate(UInt16 usnCRCValue, byte value)
        {

            // Convert to unsigned (x << 8) representation.
            UInt16 usnTemp = Convert.ToUInt16(value * 256L);
            usnCRCValue ^= usnTemp;

            for (int i = 0; i <= 7; i++)
            {
                // MSB is set; shift left and apply generator polynomial (x^16 + x^12 + x^5 + x^0)
                if ((usnCRCValue & 0x8000) == 0x8000)
                {
                    usnCRCValue = Convert.ToUInt16(((usnCRCValue * 2) ^ 4129) & 65535);
                }
                // MSB not set; shift left.
                else
                    usnCRCValue = Convert.ToUInt16((usnCRCValue * 2) & 65535);
            }

            return Convert.ToUInt16(usnCRCValue & 65535);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, short value)
        {
            // The cast reinterprets the bits, so -1 is hashed as 0xFFFF.
            return CRCUpdate(usnCRCValue, (UInt16)value);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, int value)
        {
            byte[] arrBuffer = new byte[4];
            NumToByteArrayLSB(value, arrBuffer, 0);
            return CRCUpdate(usnCRCValue, arrBuffer);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, long value)
        {
            byte[] arrBuffer = new byte[8];
            NumToByteArrayLSB(value, arrBuffer, 0);
            return CRCUpdate(usnCRCValue, arrBuffer);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, uint value)
        {
            byte[] arrBuffer = new byte[4];
            NumToByteArrayLSB(value, arrBuffer, 0);
            return CRCUpdate(usnCRCValue, arrBuffer);
        }

        public static UInt16 CRCUpdate(UInt16 usnCRCValue, string value)
        {
            char[] arrBuffer = value.ToCharArray();
            return CRCUpdate(usnCRCValue, arrBuffer);
        }

        #endregion

        #region Deserialization functions

        /// <summary>
        /// Reads nBytes little-endian bytes from nStart, with nBytes 0 meaning the whole array. The
        /// sign uses a sign-magnitude-style offset that mirrors pvtNumToByteArrayLSB, not two's
        /// complement.
        /// </summary>
        public static long ByteArrayToNumLSB(
            byte[] aInput,
            int nStart,
            int nBytes,
            bool bSigned)
        {

            long lResult = 0;
            int i;
            int nCount = 0;
            bool nNeg = false;
            if (nBytes == 0)
            {
                nStart = 0;
                nBytes = aInput.Length;
            }

            int nEnd = nStart + nBytes - 1;
            if (bSigned)
            {
                nNeg = (aInput[nEnd] & 128) == 128;
                // The top byte is briefly modified in the caller's array and restored at the end.
                // An exception in between leaves it changed, and the array must not be shared
                // across threads.
                aInput[nEnd] = Convert.ToByte(aInput[nEnd] & 127);
            }


            for (i = nStart; i <= nEnd; i++)
            {
                lResult = lResult + Convert.ToInt64(Math.Pow(256, nCount) * aInput[nStart + nCount]);
                nCount = nCount + 1;
            }
            if (nNeg)
            {
                // Reverses the writer's offset. For two bytes 0x00 0x80 this reads 0 minus 32768,
                // giving -32768.
                lResult = lResult - Convert.ToInt64(Math.Pow(256, nCount) / 2);
                aInput[nEnd] = Convert.ToByte(aInput[nEnd] | 128);
            }

            return lResult;
        }

        #endregion


        #region Serialization functions

        #region Public functions
        /// <summary>
        /// Converts a 16 bit signed numerical value (Value) to a byte and places it in the provided buffer at the provided offset.
        /// </summary>
        /// <param name="Value">The value to serialize.</param>
        /// <param name="abyOutput">The buffer to write the value to.</param>
        /// <param name="nOffset">The index in the buffer to place the value.</param>
        /// <remarks></remarks>
        public static void NumToByteArrayLSB(short Value, byte[] abyOutput, int nOffset)
        {
            pvtNumToByteArrayLSB(Convert.ToInt64(Value), 2, true, abyOutput, nOffset);
        }

        /// <summary>
        /// Converts a 32 bit signed numerical value (Value) to a byte array and places it in the provided buffer at the provided offset.
        /// </summary>
        /// <param name="Value">The value to serialize.</param>
        /// <param name="abyOutput">The buffer to write the value to.</param>
        /// <param name="nOffset">The index in the buffer to place the value.</param>
        /// <remarks></remarks>
        public static void NumToByteArrayLSB(int Value, byte[] abyOutput, int nOffset)
        {
            pvtNumToByteArrayLSB(Convert.ToInt64(Value), 4, true, abyOutput, nOffset);
        }

        /// <summary>
        /// Converts a 64 bit signed numerical value (Value) to a byte array and places it in the provided buffer at the provided offset.
        /// </summary>
        /// <param name="Value">The value to serialize.</param>
        /// <param name="abyOutput">The buffer to write the value to.</param>
        /// <param name="nOffset">The index in the buffer to place the value.</param>
        /// <remarks></remarks>
        public static void NumToByteArrayLSB(long Value, byte[] abyOutput, int nOffset)
        {
            pvtNumToByteArrayLSB(Value, 8, true, abyOutput, nOffset);
        }

        /// <summary>
        /// Converts a 16 bit unsigned numerical value (Value) to a byte array and places it in the provided buffer at the provided offset.
        /// </summary>
        /// <param name="Value">The value to serialize.</param>
        /// <param name="abyOutput">The buffer to write the value to.</param>
        /// <param name="nOffset">The index in the buffer to place the value.</param>
        /// <remarks></remarks>
        public static void NumToByteArrayLSB(UInt16 Value, byte[] abyOutput, int nOffset)
        {
            pvtNumToByteArrayLSB(Convert.ToInt64(Value), 2, false, abyOutput, nOffset);
        }
        /// <summary>
        /// Converts a 32 bit unsigned numerical value (Value) to a byte array and places it in the provided buffer at the provided offset.
        /// </summary>
        /// <param name="Value">The value to serialize.</param>
        /// <param name="abyOutput">The buffer to write the value to.</param>
        /// <param name="nOffset">The index in the buffer to place the value.</param>
        /// <remarks></remarks>
        public static void NumToByteArrayLSB(UInt32 Value, byte[] abyOutput, int nOffset)
        {
            pvtNumToByteArrayLSB(Convert.ToInt64(Value), 4, false, abyOutput, nOffset);
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Negative values are raised by half the range and then marked with the top bit. For
        /// example, -1 in two bytes becomes 32767 | 0x8000, written as FF FF. The buffer needs
        /// nNumBytes bytes from nOffset.
        /// </summary>
        private static void pvtNumToByteArrayLSB(long Value, int nNumBytes, bool bSigned, byte[] abyOutput, int nOffset)
        {

            // Tag to detect a negative number if its valid.
            bool bIsNeg = false;

            // Translate value up to 0 - (max val).
            if (bSigned && Value < 0)
            {
                bIsNeg = true;
                Value = Value + Convert.ToInt64(Math.Pow(256, nNumBytes) / 2);
            }
            // Index count.
            int nMaxIndex = nNumBytes - 1;
            // Start the most significant byte of the output array.
            abyOutput[nOffset + nMaxIndex] = (byte)(Value / Math.Pow(256, nMaxIndex));
            // Set the sign bit if need be.
            if (bSigned & bIsNeg)
            {
                abyOutput[nOffset + nMaxIndex] |= 0x80;
            }

            // Continue loop for remaining bytes.
            for (int i = nNumBytes - 2; i >= 0; i += -1)
            {
                nMaxIndex -= 1;
                // Uses double powers for masking. For eight bytes these exceed double precision,
                // so very large values may not round-trip exactly.
                abyOutput[nOffset + i] = (byte)((Value & (long)(Math.Pow(256, nMaxIndex + 1) - 1)) / Math.Pow(256, nMaxIndex));

            }
        }
        #endregion
        #endregion


    }
}
