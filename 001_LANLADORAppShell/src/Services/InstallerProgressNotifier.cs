/*
 * Turns install progress into InstallerProgressMessage sends on the messenger. A whole
 * InstallerPackage reports through its first Package, and progress for background installs is not
 * sent.
 */
using System;
using System.Linq;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Services
{
    public class InstallerProgressNotifier : IInstallerProgressNotifier
    {
        private readonly IMessenger _m;

        public InstallerProgressNotifier(IMessenger messenger)
        {
            _m = messenger;
        }

        public void Notify(bool background, InstallerPackage package,
            InstallerStatusType type, Int32 progress = 0, Exception error = null)
        {
            if (package == null || package.Packages == null || !package.Packages.Any()) return;
            // A null or empty Packages list is ignored.
            Notify(background, package.Packages[0], type, progress, error);
        }

        public void Notify(bool background, Package package,
            InstallerStatusType type, Int32 progress = 0, Exception error = null)
        {
            // A Package without a ParentPackage is dropped without building a message.
            if (package == null || package.ParentPackage == null) return;
            
            var m = new InstallerProgressMessage(type, package, progress, error);
            
            // The message is built in both cases but sent only for foreground installs.
            if (!background)
                _m.Send(m);
        }
    }
}
