/*
 * Reports install progress for either an InstallerPackage or a Package, with a background flag and
 * a status type; progress defaults to 0 and error defaults to null.
 */
using System;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IInstallerProgressNotifier
    {
        void Notify(bool background,
                    InstallerPackage package, 
                    InstallerStatusType type, 
                    int progress = 0, 
                    Exception error = null);

        void Notify(bool background,
                    Package package,
                    InstallerStatusType type,
                    int progress = 0,
                    Exception error = null);
    }
}
