/*
 * Blocking counterpart of ILogWriter with the same five methods, returning void instead of Task.
 */
using System;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ILogWriterSync
    {
        void Debug(object log);
        void Information(object log);
        void Error(object log);
        void Exception(object log, Exception exception);
        void Warning(object log);
    }
}
