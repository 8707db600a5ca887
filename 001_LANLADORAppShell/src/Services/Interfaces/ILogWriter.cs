/*
 * Async log sink with one method per level, each taking any object; Exception also takes the
 * exception itself.
 */
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ILogWriter
    {
        Task Debug(object log);
        Task Information(object log);
        Task Error(object log);
        Task Exception(object log, Exception exception);
        Task Warning(object log);
    }
}
