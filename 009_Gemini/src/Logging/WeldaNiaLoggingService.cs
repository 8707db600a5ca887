/*
 * Sends log entries down one of two paths. Plain strings go straight to an app-shell logger that
 * is resolved through the service locator. Any other object is formatted with a header, a
 * bracketed level and an optional timestamp. It is then filtered against an effective level and
 * handed to every writer delegate registered through the internal interface's LogWriters
 * collection. A foundation logger message can override the instance's header, timestamp and level
 * for its own entry.
 */
using LANLADOR.AppShell.Services.Interfaces;
using Foundation.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using CommonServiceLocator;

namespace Gemini.Logging
{
    public class WeldaNiaLoggingService : IWeldaNiaLoggingServiceInternal
    {
        private ILogger _appShellLogger;

        public WeldaNiaLoggingService(
            LANLADORLoggingLevel loggingLevel = LANLADORLoggingLevel.Info,
            bool enableTimeStamp = true,
            string header = null)
        {
            // The logger is resolved at construction, so the service locator must already be
            // configured when this service is created.
            _appShellLogger = ServiceLocator.Current.GetInstance<ILogger>();
            LoggingLevel = loggingLevel;
            EnableTimeStamp = enableTimeStamp;
            Header = header;
            _writers = new Collection<Action<string>>();
        }

        public LANLADORLoggingLevel LoggingLevel { get; protected internal set; }
        public string Header { get; protected internal set; }
        /// <summary>
        /// Nullable: only an explicit false turns the timestamp off, and null keeps it on.
        /// </summary>
        public bool? EnableTimeStamp { get; protected internal set; }

        private readonly IList<Action<string>> _writers;
        /// <summary>
        /// Exposes the same list that LogEntry iterates, so writers added here take effect on the
        /// next formatted entry.
        /// </summary>
        ICollection<Action<string>> IWeldaNiaLoggingServiceInternal.LogWriters { get { return _writers; } }

        public void LogEntry(object message, LANLADORLoggingLevel logLevel = LANLADORLoggingLevel.Verbose, Exception exception = null)
        {
            // for string
            var stringMessage = message as string;
            if (stringMessage != null)
            {
                // Verbose, Debug, Trace, Info and any unlisted level become Information, Warn
                // becomes Warning, and Exception and Error become Error.
                switch (logLevel)
                {
                    case LANLADORLoggingLevel.Verbose:
                        _appShellLogger.Information(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Debug:
                        _appShellLogger.Information(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Trace:
                        _appShellLogger.Information(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Info:
                        _appShellLogger.Information(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Warn:
                        _appShellLogger.Warning(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Exception:
                        _appShellLogger.Error(stringMessage);
                        break;
                    case LANLADORLoggingLevel.Error:
                        _appShellLogger.Error(stringMessage);
                        break;
                    default:
                        _appShellLogger.Information(stringMessage);
                        break;
                }
                // String messages stop here, so they skip the level filter, header, timestamp,
                // exception text and writer delegates.
                return;
            }

            // default log with defaults
            var header = Header;
            var timestamp = EnableTimeStamp;
            // These instance settings are the defaults; the filter below drops entries whose
            // level, compared as an integer, is below this one, but Verbose entries always pass.
            var level = LoggingLevel;

            // update with IAFLLoggerMessage
            var loggerMessage = message as IAFLFoundationLoggerMessage;
            if (loggerMessage != null)
            {
                // The wrapped LogMessage is what gets formatted, and when parameters are present
                // they replace all three defaults together, including with nulls.
                message = loggerMessage.LogMessage;
                var messageParams = loggerMessage.LoggerParameters;
                if (messageParams != null)
                {
                    header = messageParams.Header;
                    timestamp = messageParams.EnableTimeStamp;
                    level = messageParams.LoggingLevel;
                }
            }

            // skip irrelevant logs
            if (LANLADORLoggingLevel.Verbose != logLevel && (int)logLevel < (int)level)
                return;

            // Example: header "H", timestamp false, level Warn and message "x" give "H\n[Warn]x";
            // with the timestamp on, an invariant-culture date follows " - " inside the brackets.
            var logMessage = "";
            if (header != null) logMessage = header + "\n";
            var _levelString = "[" + logLevel.ToString();
            if (timestamp != false) _levelString += " - " + DateTime.Now.ToString(CultureInfo.InvariantCulture);
            _levelString += "]";
            logMessage += _levelString;

            var messageString = message.ToString();
            if (string.IsNullOrEmpty(messageString)) messageString = "";
            logMessage += messageString;

            // The exception message is appended right after the text with no separator.
            if (exception != null)
                logMessage += exception.Message;

            // With no writers registered, the formatted entry is discarded; otherwise each writer
            // gets the same string in the list's order.
            if (_writers.Count == 0)
                return;

            foreach (var fxn in _writers)
                fxn(logMessage);
        }


        public static void DebugWriteLine(string stringOut)
        {
        }
    }
}
