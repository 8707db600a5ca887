using Android.App;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Views.Android;
using LANLADOR.Foundation.Android;
using ME.Pushy.Sdk;
using Mindscape.Raygun4Net;
using Firebase;
using Xamarin.Forms;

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

        /// <summary>
        /// The app's Quick Apps on the home screen, added between the drawer and the home screen as
        /// the AppShell takes them: the AppShell's instrument pages that its own menus do not list.
        /// </summary>
        protected override void OnBuildDrawerMenu()
        {
            base.OnBuildDrawerMenu();
            AddQuickApp("File browser", "filebrowser", PageKey.FileBrowserPageURL);
            AddQuickApp("Wireless", "bluetooth_name", PageKey.WirelessConfigPage);
            AddQuickApp("Wake lock", "transparenticon", PageKey.WakeLockPageURL);
            AddQuickApp(LANLADOR.AppShell.Kernel.AppCore.Resources.Translations.DrawerMenu_CheckUpdates, "aflpackage", PageKey.InstallerPageURL);
        }

        private void AddQuickApp(string name, string image, string pageKey)
        {
            BootStrapHelper.AppSpecificMenuItems.Add(new LANLADOR.AppShell.DAL.DataStorage.MenuItem { Name = name, ImagePath = image, AutomationId = pageKey, Command = new Command(async () => await NavService.NavigateTo(pageKey, true)) });
        }

        protected override void OnRegisterCrashReporting()
        {
            RaygunClient.Attach(PackageName);
        }

        /// <summary>
        /// What the AppShell takes from each app: the address its help page opens and the test types
        /// its test setups offer (a later start puts them in again over the same ids).
        /// </summary>
        protected override async void OnPerformAppSpecificInits()
        {
            ApplicationConstants.HelpURL = "https://lanlador.example/help";
            var testTypes = Ioc.GetInstance<ITestTypeRepository>();
            await testTypes.InsertAsync(new TestType("OLTS", "Loss (OLTS)"));
            await testTypes.InsertAsync(new TestType("EFI", "Inspection (EFI)"));
        }
    }
}
