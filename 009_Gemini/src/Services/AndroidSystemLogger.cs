/*
 * Sends each message to Android's log under the fixed tag "Gemini", at the level the method's name
 * gives. The format overloads expand their arguments with string.Format first.
 */
using System;

namespace Gemini.Services
{
    /// <summary>
    /// Writes every level to the Android log under one tag; it is also the Foundation library's
    /// logger, whose messages go out at info level.
    /// </summary>
    public class AndroidSystemLogger : ILogger, Foundation.IFoundationLogger
    {
        /// <summary>
        /// Every message shares this one tag, so logcat can be filtered to the app with it.
        /// </summary>
        private const string TAG = "Gemini";

        /// <summary>
        /// string.Format throws a FormatException when the format names an argument index that args
        /// does not have; the single-string overloads pass text through unformatted.
        /// </summary>
        public void Verbose(String format, params Object[] args)
        {
            Android.Util.Log.Verbose(TAG, string.Format(format, args));
        }

        public void Info(String format, params Object[] args)
        {
            Android.Util.Log.Info(TAG, string.Format(format, args));
        }

        public void Info(String msg)
        {
            Android.Util.Log.Info(TAG, msg);
        }

        public void Warning(String message)
        {
            Android.Util.Log.Warn(TAG, message);
        }

        public void Error(String format, params Object[] args)
        {
            Android.Util.Log.Error(TAG, string.Format(format, args));
        }

        public void Error(String msg)
        {
            Android.Util.Log.Error(TAG, msg);
        }

        /// <summary>
        /// The exception is added through its ToString, so its type, message and stack trace follow
        /// the message after a space; a null ex adds nothing.
        /// </summary>
        public void Exception(String message, Exception ex)
        {
            Android.Util.Log.Error(TAG, message + " " + ex);
        }

        public void Debug(String msg)
        {
            Android.Util.Log.Debug(TAG, msg);
        }

        public void Debug(String format, params Object[] args)
        {
            Android.Util.Log.Debug(TAG, string.Format(format, args));
        }

        /// <summary>
        /// The Foundation library logs through this method, and it goes through the same path as
        /// Info.
        /// </summary>
        public void Log(String format, params Object[] args)
        {
            Info(format, args);
        }
    }
}
