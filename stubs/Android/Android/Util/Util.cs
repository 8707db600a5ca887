// Stands in for Mono.Android's Android.Util: Log (logcat; lines go to standard error as "P/tag: message"),
// AndroidException and Patterns (e-mail addresses).
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Verbose(string tag, string msg)
        {
            return Write('V', tag, msg);
        }

        public static int Debug(string tag, string msg)
        {
            return Write('D', tag, msg);
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Write('D', tag, string.Format(format, args));
        }

        public static int Info(string tag, string msg)
        {
            return Write('I', tag, msg);
        }

        public static int Info(string tag, string format, params object[] args)
        {
            return Write('I', tag, string.Format(format, args));
        }

        public static int Warn(string tag, string msg)
        {
            return Write('W', tag, msg);
        }

        public static int Warn(string tag, string format, params object[] args)
        {
            return Write('W', tag, string.Format(format, args));
        }

        public static int Error(string tag, string msg)
        {
            return Write('E', tag, msg);
        }

        public static int Error(string tag, string format, params object[] args)
        {
            return Write('E', tag, string.Format(format, args));
        }

        /// <summary>
        /// Lines go to standard error, not logcat, and the count returned is the line's length in
        /// characters, where Android returns the number of bytes written.
        /// </summary>
        private static int Write(char priority, string tag, string msg)
        {
            string line = priority + "/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException()
        {
        }

        public AndroidException(string message) : base(message)
        {
        }
    }

    public static class Patterns
    {
        /// <summary>name@host.domain: letters, digits and . _ % + - before the @, dot-separated labels after it.</summary>
        public static readonly Java.Util.Regex.Pattern EmailAddress = Java.Util.Regex.Pattern.Compile("[a-zA-Z0-9+._%-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9-]{0,25})+");
    }
}
