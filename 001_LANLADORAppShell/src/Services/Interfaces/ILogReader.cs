/*
 * Reads log content asynchronously and lists the log files, their directory and environment
 * details.
 */
using System.Dynamic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ILogReader
    {
        Task<string> ReadLog();

        string[] GetLogFiles();

        string GetLogDir();

        string GetEnvironmentDetails();
    }
}
