// Stands in for Mono.Android's Android.Util: Log (logcat; lines go to standard error as "P/tag: message") and AndroidException.
using System;

namespace Android.Util
{
    public static class Log
    {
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
}
