/*
 * Encodes bytes as Base64 through Android's Base64 utility, using its default flags.
 */
using Android.Util;
using LANLADOR.Foundation.Common;

namespace Gemini.Installer
{
    public class AndroidBase64 : IBase64
    {
        public string Encode(byte[] data)
        {
            return Base64.EncodeToString(data, Base64Flags.Default);
        }
    }
}
