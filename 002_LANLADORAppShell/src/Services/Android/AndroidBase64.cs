/*
 * Encodes bytes as Base64 text using Android's default flags, which wrap long output across lines.
 */
using Android.Util;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidBase64 : IBase64
    {
        public string Encode(byte[] data)
        {
            return global::Android.Util.Base64.EncodeToString(data, Base64Flags.Default);
        }
    }
}
