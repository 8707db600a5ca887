using Android.App;
using LANLADOR.AppShell.AppCore;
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
        }

        /// <summary>
        /// What the AppShell takes from each app: the address its help page opens.
        /// </summary>
        protected override void OnPerformAppSpecificInits()
        {
            ApplicationConstants.HelpURL = "https://lanlador.example/help";
        }
    }
}
