/*
 * Front-end logger that accepts writers of both kinds, async ILogWriter and sync ILogWriterSync,
 * and carries a settable app name. Each level call takes a message, an optional source type, and
 * the caller's member name, which the compiler fills in through CallerMemberName when it is
 * omitted.
 */
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ILogger
    {
        string LoggingAsAppName { get; set; }

        void RegisterWriter(ILogWriter writer);
        void RegisterWriter(ILogWriterSync syncWriter);

        void Debug(string message, Type type = null, [CallerMemberName]string callerMember = null);
        void Information(string message, Type type = null, [CallerMemberName]string callerMember = null);
        void Error(string message, Type type = null, [CallerMemberName]string callerMember = null);
        void Exception(string message, Exception exception, Type type = null, [CallerMemberName]string callerMember = null);
        void Warning(string message, Type type = null, [CallerMemberName]string callerMember = null);
    }
}
