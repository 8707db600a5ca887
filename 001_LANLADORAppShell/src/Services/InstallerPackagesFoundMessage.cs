/*
 * Messenger payload carrying a package list, the installer for it and an optional action to run
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.AppShell.Services
{
    public class InstallerPackagesFoundMessage
    {
        public IInstaller Installer { get; private set; }
        public List<InstallerPackage> Packages { get; private set; }
        public Action SendNotificationAction { get; private set; }

        /// <summary>
        /// notify defaults to null, in which case BackgroundInstaller sends no notification after a
        /// run.
        /// </summary>
        public InstallerPackagesFoundMessage (IInstaller installer, List<InstallerPackage> pkgs, Action notify = null)
        {
            Installer = installer;
            Packages = pkgs;
            SendNotificationAction = notify;
        }
    }
}
