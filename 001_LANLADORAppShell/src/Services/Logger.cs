/*
 * Fans each log call out to registered writers. A level method builds one LogMessage stamped with
 * the app name, then hands that same object first to every ILogWriter and then to every
 * ILogWriterSync. Writers are registered ahead of time, with at most one per concrete type in each
 * list, and stay registered for the logger's lifetime. Nothing catches writer exceptions, so a
 * throwing writer stops the remaining writers for that call.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.Services.Interfaces;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Ioc;

namespace LANLADOR.AppShell.Services
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Registration keeps at most one writer per concrete type, and writers run in registration
        /// order.
        /// </summary>
        private readonly List<ILogWriter> _writers = new List<ILogWriter>();
        private readonly List<ILogWriterSync> _syncWriters = new List<ILogWriterSync>();
        public string LoggingAsAppName { get; set; } = "LANLADOR.AppShell";

        public Logger(string appName)
        {
            // Overwrites the property's default, so the default only matters if the property is
            // set back later.
            LoggingAsAppName = appName;
        }

        public void RegisterWriter(ILogWriter writer)
        {
            // A second instance of an already registered type is silently ignored, even if it is
            // configured differently.
            if (!_writers.Exists(item => item.GetType() == writer.GetType()))
            {
                _writers.Add(writer);
            }
        }

        public void RegisterWriter(ILogWriterSync syncWriter)
        {
            if (!_syncWriters.Exists(item => item.GetType() == syncWriter.GetType()))
            {
                _syncWriters.Add(syncWriter);
            }
        }

        public void Debug(string message, Type type = null, string callerMember = null)
        {
            var logMessage = new LogMessage(LoggingAsAppName, type, callerMember, message, LogType.DEBUG, "");
            foreach (var writer in _writers)
                writer.Debug(logMessage);
            foreach (var writer in _syncWriters)
                writer.Debug(logMessage);
        }

        /// <summary>
        /// Only this method has CallerMemberName, so the compiler fills in the calling method here;
        /// the other levels record null unless callerMember is passed explicitly.
        /// </summary>
        public void Information(string message, Type type = null, [CallerMemberName]string callerMember = null)
        {
            var logMessage = new LogMessage(LoggingAsAppName, type, callerMember, message, LogType.INFORMATION, "");
            foreach (var writer in _writers)
                writer.Information(logMessage);
            foreach (var writer in _syncWriters)
                writer.Information(logMessage);
        }

        public void Error(string message, Type type = null, string callerMember = null)
        {
            var logMessage = new LogMessage(LoggingAsAppName, type, callerMember, message, LogType.ERROR, "");
            foreach (var writer in _writers)
                writer.Error(logMessage);
            foreach (var writer in _syncWriters)
                writer.Error(logMessage);
        }

        public void Exception(string message, Exception exception, Type type = null, string callerMember = null)
        {
            // exception.ToString() supplies the stack trace text, so a null exception throws here
            // before any writer runs.
            var logMessage = new LogMessage(LoggingAsAppName, type, callerMember, message, LogType.EXCEPTION, exception.ToString());
            foreach (var writer in _writers)
                writer.Exception(logMessage, exception);
            foreach (var writer in _syncWriters)
                writer.Exception(logMessage, exception);
        }

        public void Warning(string message, Type type = null, string callerMember = null)
        {
            var logMessage = new LogMessage(LoggingAsAppName, type, callerMember, message, LogType.WARNING, "");
            foreach (var writer in _writers)
                writer.Warning(logMessage);
            foreach (var writer in _syncWriters)
                writer.Warning(logMessage);
        }
    }

    public class LogMessage
    {
        public string LogId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public LogType Type { get; set; }
        public string Message { get; set; }
        public string Stacktrace { get; set; }
        public string ApplicationName { get; set; }

        public LogMessage(string appname, Type type, string method, string message, LogType logType, string stacktrace)
        {
            ApplicationName = appname;
            LogId = Guid.NewGuid().ToString();
            TimeStamp = DateTime.UtcNow;
            // AssemblyName actually holds the type's namespace, and both fields become empty
            // strings when no type is given.
            AssemblyName = type != null ? type.Namespace : "";
            ClassName = type != null ? type.Name : "";
            MethodName = method;
            Type = logType;
            Message = message;
            Stacktrace = stacktrace;
        }
        public override string ToString()
        {
            string typeStr = "<" + Type.ToString() + ">";
            // Produces "App - time <LEVEL>[Namespace:Class:Method] text". The time uses a 12-hour
            // clock with milliseconds and AM/PM but no zone marker, even though it is UTC. Only
            // EXCEPTION entries append a newline and the stack trace.
            return $"{ApplicationName} - {TimeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} {typeStr}[{AssemblyName}:{ClassName}:{MethodName}] {Message}{(Type == LogType.EXCEPTION ? "\n" + Stacktrace : "")}";
        }
    }
}
