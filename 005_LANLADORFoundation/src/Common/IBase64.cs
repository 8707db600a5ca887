/*
 * Declares a single operation that turns a byte array into Base64 text.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    public interface IBase64
    {
        String Encode(byte[] data);
    }
}
