/*
 * Pushes one package, optionally in the background, with cancellation, and returns a Boolean.
 */
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services
{
    public interface IPackageTransportService
    {
        Task<Boolean> PushPackage(Package p, bool background, System.Threading.CancellationToken token);
    }
}
