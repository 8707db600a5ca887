/*
 * Web side of installation: lists packages and downloads one, optionally in the background; both
 * calls are cancellable and the download returns a boolean.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IInstallerRestService
    {
        Task<List<Package>> GetPackages(CancellationToken token);

        Task<bool> DownloadPackage(bool background, Package package, CancellationToken token);
    }
}
