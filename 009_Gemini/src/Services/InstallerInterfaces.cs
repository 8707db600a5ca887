/*
 * Callback types for installer progress: per-package status with optional progress and error,
 * packages that need updating, a request for carrier software, readiness to install, and the start
 * of an update check.
 */
using System;
using System.Collections.Generic;
using Gemini.Installer;
using Gemini.Olts;

namespace Gemini.Services
{
    public delegate void OnStatusUpdateListener(InstallerStatusType type, FoundationPackageInfo package, int progress = 0, Exception error = null);
    public delegate void OnSoftwareRequiresUpdateListener(List<FoundationPackageInfo> packages);
    public delegate void OnRequestingCarrierSoftwareListener();
    public delegate void OnSoftwareReadyToInstallListener(bool ready);
    public delegate void OnCheckingForSoftwareUpdatesListener();
   
}
