using System;

namespace Foundation.Utils.Logging
{
    #region Defined Logger Protocols
    /// <summary>
    /// Defines the sentinel values for the logging level of <see cref="IAFLFoundationLoggerParameters"/>
    /// objects.
    /// </summary>
    public enum LANLADORLoggingLevel : int
    {
        /// <summary>
        /// A Filter flag value, not an actual logging level.
        /// </summary>
        Unset = -1,
        /// <summary>
        /// All logging turned off.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Only output log notifices resulting from unrecoverable failures.
        /// </summary>
        Fatal,
        /// <summary>
        /// Log errors and fatalilities.  Errors log "possible" failures and messages that are recoverable.
        /// </summary>
        Error,
        /// <summary>
        /// Warnings.
        /// </summary>
        Warn,
        /// <summary>
        /// Info messages are informational, and do not correlate to warnings, errors, or fatal exceptions.
        /// </summary>
        Info,
        /// <summary>
        /// A superset of <see cref="Info"/>, Verbose messages are descriptive, detailed messages 
        /// </summary>
        Verbose,
        /// <summary>
        /// The default logging value; the <see cref="IAFLFoundationLoggingService"/> decides how to treat it.
        /// </summary>
        Default,
        /// <summary>
        /// Debugging detail.
        /// </summary>
        Debug,
        /// <summary>
        /// Tracing detail, finer than <see cref="Debug"/>.
        /// </summary>
        Trace,
        /// <summary>
        /// An exception was caught.
        /// </summary>
        Exception,
        /// <summary>
        /// Information kept in production logs.
        /// </summary>
        PRODUCTION_INFO
    }

    /// <summary>
    /// logging parameters protocol to configure how the <see cref="IAFLFoundationLoggingService"/> 
    /// should author its messages
    /// </summary>
    public interface IAFLFoundationLoggerParameters 
    {
        /// <summary>
        /// A logging level to set when a <see cref="IAFLFoundationLoggerMessage"/> 
        /// is sent.
        /// </summary>
        LANLADORLoggingLevel LoggingLevel { get; }

        /// <summary>
        /// A message string to display with the log, used to set the header of the message.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Indicates whether a timestamp should be automatically added to the message.
        /// </summary>
        bool? EnableTimeStamp{ get; }
    };

     /// <summary>
     /// Defines the minimal protocol of a type that can be submitted to the <see cref="IAFLFoundationLoggingService"/>.
     /// </summary>
     /// <remarks>
     /// Currently implemented via <see cref="LANLADORFoundationDebuggingLogger"/>
     /// </remarks>
     public interface IAFLFoundationLoggerMessage
    {
        /// <summary>
        /// An instance of the <see cref="IAFLFoundationLoggerParameters"/>, used to configure HOW the
        /// message is logged.
        /// </summary>
        IAFLFoundationLoggerParameters LoggerParameters { get; }

        /// <summary>
        /// The message text to log.
        /// </summary>
        string LogMessage {get;}
    };
    #endregion

    /// <summary>
    /// defines the protocol for the minimal logging service
    /// </summary>
    public interface IAFLFoundationLoggingService
    {
        /// <summary>
        /// Message is typed object, so implementations must type-test it;
        /// LANLADORFoundationDebuggingLogger passes itself as an IAFLFoundationLoggerMessage. The
        /// logLevel argument is separate from the message's own LoggingLevel, and the service
        /// decides which applies.
        /// </summary>
        void LogEntry(object message, LANLADORLoggingLevel logLevel = LANLADORLoggingLevel.Default, Exception exception = null);
    }
}
