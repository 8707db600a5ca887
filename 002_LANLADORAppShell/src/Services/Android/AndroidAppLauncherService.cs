/*
 * Launches other installed apps by package name through the Android package manager. The
 * constructor reads the context from the context service once, so both methods use that same
 * context for the object's lifetime, even if the service later points at another one. CanLaunch
 * lets callers check first, because LaunchApplication logs and throws when the name is null or no
 * launch intent exists.
 */
using System;
using Android.Content;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidAppLauncherService : IAppLauncherService
    {
        private readonly Context _context;
        private readonly Interfaces.ILogger _logger;

        public AndroidAppLauncherService(IActiveContextService contextService,Interfaces.ILogger logger)
        {
            _context = contextService.GetCurrentContext();
            _logger = logger;
        }

        public bool CanLaunch(string package)
        {
            if(string.IsNullOrEmpty(package))
            {
                return false;
            }

            // A null launch intent means the package is not installed or has no launchable
            // activity.
            var intent = _context.PackageManager.GetLaunchIntentForPackage(package);
            return intent != null;
        }

        public void LaunchApplication(string package)
        {
            if(package == null)
            {
                _logger.Error("AndroidAppLauncherService : Couldn't launch app , package name was null");
                throw new NullReferenceException("package is null");
            }

            var intent = _context.PackageManager.GetLaunchIntentForPackage(package);
            if(intent == null)
            {
                _logger.Error("AndroidAppLauncherService : Couldn't launch app , intent was null");
                throw new NullReferenceException("Application not installed");
            }

            _logger.Information("AndroidAppLauncherService : Launching " + package);
            _context.StartActivity(intent);
        }
    }
}
