// Stands in for Mono.Android's Android.Util.Base64 over System.Convert.
using System;

namespace Android.Util
{
    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
        Crlf = 4,
        UrlSafe = 8,
    }

    public static class Base64
    {
        /// <summary>Android wraps the text every 76 characters with "\n" unless NoWrap is given.</summary>
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            string text = Convert.ToBase64String(input);
            if ((flags & Base64Flags.UrlSafe) != 0)
                text = text.Replace('+', '-').Replace('/', '_');
            if ((flags & Base64Flags.NoPadding) != 0)
                text = text.TrimEnd('=');
            if ((flags & Base64Flags.NoWrap) != 0)
                return text;
            string newline = (flags & Base64Flags.Crlf) != 0 ? "\r\n" : "\n";
            var wrapped = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i += 76)
                wrapped.Append(text, i, Math.Min(76, text.Length - i)).Append(newline);
            return wrapped.ToString();
        }

        public static byte[] Decode(string str, Base64Flags flags)
        {
            // Flags are ignored here: '-' and '_' are always read as URL-safe characters, which
            // Android accepts only when UrlSafe is given.
            string text = str.Replace("\n", "").Replace("\r", "").Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }
    }
}
