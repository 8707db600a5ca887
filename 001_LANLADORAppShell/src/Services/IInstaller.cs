/*
 * Installer contract: list packages and install one, both cancellable, with an optional background
 * flag that defaults to false.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services
{
    public interface IInstaller
    {
        Task<List<Package>> GetPackages(CancellationToken token);

        Task<bool> InstallPackage(InstallerPackage package, CancellationToken token, bool background = false);
    }
}
