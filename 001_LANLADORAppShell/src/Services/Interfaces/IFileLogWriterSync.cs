/*
 * Synchronous file-backed log writer that exposes its file name, its directory, the log level, the
 * maximum size and the maximum file count, plus an ApplySettings call.
 */
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IFileLogWriterSync : ILogWriterSync
    {
        string GetLogFileName();
        string GetLogDirectory();
        LogLevel CurrentLogLevel { get; set; }
        long CurrentMaxLogSize { get; set; }
        int CurrentMaxLogFiles { get; set; }

        void ApplySettings();
    }
}
