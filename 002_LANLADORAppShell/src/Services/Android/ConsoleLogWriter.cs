/*
 * Writes log entries to the Android log synchronously. Each method casts its argument to
 * LogMessage, uses the message's Type as the Android log tag and its ToString() as the text, and
 * picks the matching Log level. Exception also writes at Error level.
 */
using LANLADOR.AppShell.Services.Interfaces;
using Android.Util;
using System;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// A simple Console Logger
    /// </summary>
    public class ConsoleLogWriter : ILogWriterSync
    {
        private string AssociatedFileLogName { get; set; }

        public ConsoleLogWriter(string associatedFileLogName = "")
        {
            this.AssociatedFileLogName = associatedFileLogName;
            Log.Info(String.Format("{0}.ConsoleLogWriter", this.GetType()), string.Format("Intializing console logger.  Log entries can also be found in files {0}", AssociatedFileLogName));
        }

        public void Debug(object log)
        {
            Log.Debug(((LogMessage)log).Type.ToString(), log.ToString());
        }

        public void Information(object log)
        {
            // Only this level catches failures, such as an argument that fails the LogMessage
            // cast, and reports them under the "LOGGING ERROR" tag; the other methods let such
            // failures propagate to the caller.
            try
            {
                Log.Info(((LogMessage)log).Type.ToString(), log.ToString());
            }
            catch (Exception ex)
            {
                Log.Error("LOGGING ERROR", String.Format("Call to {0}.Log.Info failed for message---> {1} with exception--->{2}", this.GetType(), log, ex));
            }
        }

        public void Error(object log)
        {
            Log.Error(((LogMessage)log).Type.ToString(), log.ToString());
        }

        public void Exception(object log, Exception exception)
        {
            Log.Error(((LogMessage)log).Type.ToString(), log.ToString());
        }

        public void Warning(object log)
        {
            Log.Warn(((LogMessage)log).Type.ToString(), log.ToString());
        }
    }
}
