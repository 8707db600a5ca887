using System;

namespace Gemini.Services
{
    /// <summary>
    /// Interface for logging functionality.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a verbose message.
        /// </summary>
        /// <param name="format">The message containing format specifiers.</param>
        /// <param name="args">The arguments to fill in.</param>
        void Verbose(string format, params object[] args);

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="format">The message containing format specifiers.</param>
        /// <param name="args">The arguments to fill in.</param>
        void Info(string format, params object[] args);

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="msg">The message.</param>
        void Info(string msg);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        void Warning(string message);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="format">The message containing format specifiers.</param>
        /// <param name="args">The arguments to fill in.</param>
        void Error(string format, params object[] args);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="msg">The message.</param>
        void Error(string msg);

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception itself.</param>
        void Exception(string message, Exception ex);

        /// <summary>
        /// Logs a message at the DEBUG level
        /// </summary>
        /// <param name="msg">The message.</param>
        void Debug(string msg);

        /// <summary>
        /// Logs a message at the debug level
        /// </summary>
        /// <param name="format">The message containing format specifiers.</param>
        /// <param name="args">The arguments to fill in.</param>
        void Debug(string format, params object[] args);
    }
}
