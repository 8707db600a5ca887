/*
 * Top-level installer control: start for one or several InstallerTypes, stop, refresh, install a
 * package, read the InstallerContext, toggle developer mode with boolean results, and hold the
 * notification and page key settings.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IInstallerService
    {
        void Start(InstallerType type);

        void Start(List<InstallerType> types);

        void Stop();

        void Refresh();

        Task<bool> InstallPackage(InstallerPackage package, CancellationToken token);

        InstallerContext GetContext();

        bool EnableDeveloperMode();
        bool DisableDeveloperMode();
        bool DeveloperModeEnabled { get; }

        bool NotificationsEnabled { get; set; }

        string PageKey { get; set; }
    }
}
