/*
 * Contract for running a command string and asynchronously returning a list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IShellService
    {
        Task<List<string>> ExecuteCommand(string command);
    }
}
