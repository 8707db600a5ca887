using Android.App;
using LANLADOR.AppShell.Views.Android;
using LANLADOR.Foundation.Android;
using ME.Lordatix.Sdk;
using Mindscape.Raygun4Net;
using Firebase;

namespace AppShellApp
{
    /// <summary>
    /// The shortest app built on the AppShell: its start is the AppShell's own.
    /// </summary>
    [Activity(Label = "AppShell", MainLauncher = true)]
    public class MainActivity : AppShellMainActivity
    {
        /// <summary>
        /// Listens on the push channel the Android bootstrapper will pick: Pushy on a Foundation
        /// device, Firebase elsewhere.
        /// </summary>
        protected override void OnRegisterForNotifications()
        {
            if (new ConfigurationService().IsFoundation)
                Pushy.Listen(this);
            else
                FirebaseApp.InitializeApp(this);
        }

        protected override void OnRegisterCrashReporting()
        {
            RaygunClient.Attach(PackageName);
            RaygunClient.Current.User = LANLADOR.AppShell.AppCore.ApplicationConstants.UserName;
        }

        protected override void OnPerformAppSpecificInits()
        {
        }
    }
}
