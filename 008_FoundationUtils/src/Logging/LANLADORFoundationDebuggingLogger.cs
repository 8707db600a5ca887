using System;
using CommonServiceLocator;

namespace Foundation.Utils.Logging
{
    /// <summary>
    /// This is the <see cref="IAFLFoundationLoggerMessage"/> that is used by the 
    /// <see cref="MyLogger"/> instance.
    /// </summary>
    /// <remarks>
    /// It also serves as its own <see cref="IAFLFoundationLoggerParameters"/>, taken from its static settings.
    /// </remarks>
    public class LANLADORFoundationDebuggingLogger: IAFLFoundationLoggerMessage, IAFLFoundationLoggerParameters
    {
        /// <summary>
        /// Shared by every caller through the single instance, so it is only meaningful while
        /// _messageLock is held.
        /// </summary>
        private string _logMessage;

        /// <summary>
        /// Static so that all entries, from any thread, serialize through one lock around setting
        /// and handing off the message.
        /// </summary>
        private static readonly Object _messageLock = new object();

        /// <summary>
        /// Singleton instance of the debugging logger.
        /// </summary>
        /// <remarks>
        /// In this implementation the <see cref ="StaticLoggingLevel"/> is "Default"
        /// and time stamps are enabled by default.
        /// </remarks>
        static readonly Lazy<LANLADORFoundationDebuggingLogger> _singleton = new Lazy<LANLADORFoundationDebuggingLogger>(ConstructLogger);

        /// <summary>
        /// The designated logging level for this Logger 
        /// </summary>
        public static LANLADORLoggingLevel StaticLoggingLevel {get; set;} = LANLADORLoggingLevel.Default;

        /// <summary>
        /// A static header string for the debugging logger
        /// </summary>
        /// <remarks>
        /// If assigned and non-null, this string may appear at the 
        /// beginning of a debugging log...!
        /// </remarks>
        public static string StaticHeader {get; set;}

        /// <summary>
        /// A Logging server that will be used for processing...
        /// </summary>
        /// <remarks>
        /// This -- if non-null -- will use this service as the logger, 
        /// otherwise the logging service is resolved through the service locator
        /// </remarks>        
        public static IAFLFoundationLoggingService StaticLoggingService {get; set;}

        /// <summary>
        /// Read back through EnableTimeStamp, which therefore never reports null even though its
        /// type allows it.
        /// </summary>
        public static bool StaticEnableTimeStamp { get; set; } = true;

        /// <summary>
        /// Construct an instance (singleton) of the debug logger...
        /// </summary>
        static LANLADORFoundationDebuggingLogger ConstructLogger()
        {
            // Called once by the Lazy on first access to MyLogger; Lazy's default mode makes that
            // first construction thread-safe.
            return new LANLADORFoundationDebuggingLogger();
        }

        /// <summary>
        /// Honor the Singleton Pattern and prevent external class construction
        /// of additional <see cref="LANLADORFoundationDebuggingLogger"/> Instances
        /// </summary>
        /// <remarks>
        /// This is the default (and only) constructor visible for a singleton class
        /// to prevent any additinoal creation.
        /// </remarks>
        private LANLADORFoundationDebuggingLogger()
        {
        }

        /// <summary>
        /// The singular Normal debugging logger to use in your project.
        /// </summary>
        /// <value>
        /// Returns a reference to the singleton instance of the <see cref="LANLADORFoundationDebuggingLogger"/>
        /// </value>
        public static LANLADORFoundationDebuggingLogger MyLogger
        {
            // The first read constructs the instance; later reads return that same object.
            get { return _singleton.Value; }
        }

        /// <summary>
        /// Convenience mthod to author a log entry from the <see cref="MyLogger"/> Instance
        /// </summary>
        /// <param name="messageString"></param>
        /// <param name="logLevel"></param>
        /// <param name="exception"></param>
        public void MyLogEntry(string messageString, LANLADORLoggingLevel logLevel = LANLADORLoggingLevel.Default, Exception exception = null) 
        {
            // The service receives this shared instance rather than a copy, so LogMessage must not
            // change until LogEntry returns; the lock keeps another caller from overwriting it
            // mid-call.
            lock (_messageLock)
            {
                // A service that keeps the message object and reads it after LogEntry returns may
                // see a later caller's text.
                LogMessage = messageString;
                (LANLADORFoundationDebuggingLogger.StaticLoggingService ?? ServiceLocator.Current.GetInstance<IAFLFoundationLoggingService>()).LogEntry(this, logLevel: logLevel, exception: exception );
            }
        }
        #region IAFLFoundationLoggerMessage implementations

        /// <summary>
        /// These read the static settings at the moment the service asks, so a change to them
        /// affects the very next entry, not a snapshot.
        /// </summary>
        public LANLADORLoggingLevel LoggingLevel => LANLADORFoundationDebuggingLogger.StaticLoggingLevel;

        public string Header => LANLADORFoundationDebuggingLogger.StaticHeader;

        public bool? EnableTimeStamp => LANLADORFoundationDebuggingLogger.StaticEnableTimeStamp;

        /// <summary>
        /// Returns itself, so the parameters and the message are always the same object.
        /// </summary>
        public IAFLFoundationLoggerParameters LoggerParameters { get{ return this; } }

        public string LogMessage { get => _logMessage; protected internal set => _logMessage = value; }

        #endregion
    }
}
