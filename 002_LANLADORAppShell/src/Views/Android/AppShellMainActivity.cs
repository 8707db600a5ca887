/*
 * Serves as the abstract base Android activity that boots an AppShell app. OnCreate runs a fixed
 * sequence of overridable steps: it creates the dependency container, logging, the Android and
 * cross-platform bootstrappers, registrations, menus, pages and optional Rogue configuration, then
 * loads the Xamarin.Forms App and finally asks for runtime permissions. Most steps delegate to one
 * AppShellBootstrappingHelper and copy what it builds (container, view models, About items) into
 * this activity's properties, where later steps and subclasses read them. The order matters
 * because each step relies on state set earlier, such as the container before the Android
 * bootstrapper and the logger before any registration that logs. The activity also subscribes to
 * remote notification messages and turns each into a system notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.RoguePlatform.CoreServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Console = System.Console;

namespace LANLADOR.AppShell.Views.Android
{
    /// <summary>
    /// Baseclass of Apps built on the Android version of the AppShell
    /// </summary>
    public abstract class AppShellMainActivity : FormsAppCompatActivity
    {
        #region Properties

        /// <summary>
        /// Set from the bootstrapping helper in OnInitPrebootstrap, the first hook after Forms
        /// initialisation; every later step resolves services through it.
        /// </summary>
        public IAtlasIoc Ioc { get; protected set; }
        /// <summary>
        /// Null until OnInitLogging runs, so hooks that run earlier, such as
        /// OnRegisterForNotifications, cannot log through it.
        /// </summary>
        public ILogger Logger { get; protected set; }

        public AndroidBootstrapper AppShellAndroidBootstrapper { get; private set; }
        public Bootstrapper AppShellXamarinFormsBootstrapper { get; private set; }

        public ObservableCollection<DAL.DataStorage.MenuItem> AppSpecificMenuItems { get; protected set; }
        public IAppShell2DrawerPageViewModel DrawerPageViewModel { get; protected set; }

        public IAppShell2HomePageViewModel HomePageViewModel { get; protected set; }
        public NavigationService NavService { get; protected set; }


        public IAboutPageViewModel AboutPageViewModel { get; protected set; }

        public AppShellBootstrappingHelper BootStrapHelper { get; private set;  }
        public ObservableCollection<LANLADOR.Components.UI.AppShell.Framework.Models.RogueCarrierInformation> RogueSoftwareAboutPageItems { get; set; }

        #endregion

        #region Activity lifecyle methods and overrides

        /// <summary>
        /// Runs the whole boot sequence; subclasses change individual steps by overriding the
        /// virtual and abstract hooks it calls, not this method.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            Console.WriteLine(string.Format("{0}.OnCreate", this.GetType()));

            BootStrapHelper = new AppShellBootstrappingHelper();
            // The tab and toolbar layouts are assigned before base.OnCreate because the Forms
            // activity base reads them while it is being created.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);

            OnInitPrebootstrap();
            OnDefineApplicationConstants();

            // Pre-register listener to get around some bootstrapping gotchas
            OnRegisterForNotifications();

            // Needs the container set by OnInitPrebootstrap, and OnInitLogging below needs this
            // bootstrapper to create the logger.
            AppShellAndroidBootstrapper = new AndroidBootstrapper(Ioc);
            // DI must be initialized before logging can occure
            OnInitLogging();

            // Configure exception handler
            OnRegisterCrashReporting();

            OnBootstrapAppShellAndroid();
            OnSetupNotificationReceived();
            // Follows the Android bootstrap run because it resolves services such as navigation
            // and localisation from the container.
            OnCreateAppShellCrossPlatformFeatures();
            OnRegisterThirdPartyLibs();
            OnBuildDrawerMenu();
            OnBuildHomeScreen();
            // The drawer lists the home screen's Quick Apps, so it is drawn once they exist.
            DrawDrawerMenu();
            OnBuildSettingsPage();

            this.OnConfigureRogueSoftwareUpdates();

            this.OnConfigureRogueModules();

            OnPostBootstrap();

            OnBuildAboutScreen();
            // The Forms application is loaded only after every service, view model and page has
            // been registered or built, so its pages can resolve them.
            LoadApplication(new App());
            OnPerformAppSpecificInits();

            // Kept last so the permission prompt comes after the application UI has been loaded.
            this.OnObtainRequiredPermissions();
        }

        /// <summary>
        /// Asks at runtime for external storage read, external storage write and camera access,
        /// listing only the permissions not already granted. The work is handed to the main-thread
        /// dispatcher, and request code 1 identifies the request in the permission result callback.
        /// </summary>
        protected virtual void OnObtainRequiredPermissions()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Runtime permission requests exist only from API level 23; on older versions
                // permissions are granted at install time, so nothing is asked.
                if (((int)global::Android.OS.Build.VERSION.SdkInt) < 23)
                {
                    return;
                }

                this.Logger.Information(string.Format("{0} requesting permissions", this.GetType()), null, "OnObtainRequiredPermissions");

                List<string> required = new List<string>();
                if (this.PackageManager.CheckPermission("android.permission.READ_EXTERNAL_STORAGE", this.PackageName) != Permission.Granted)
                {
                    this.Logger.Information(string.Format("{0} requesting permission ReadExternalStorage", this.GetType()), null, "OnObtainRequiredPermissions");
                    required.Add("android.permission.READ_EXTERNAL_STORAGE");
                }

                if (this.PackageManager.CheckPermission("android.permission.WRITE_EXTERNAL_STORAGE", this.PackageName) != Permission.Granted)
                {
                    this.Logger.Information(string.Format("{0} requesting permission WriteExternalStorage", this.GetType()), null, "OnObtainRequiredPermissions");
                    required.Add("android.permission.WRITE_EXTERNAL_STORAGE");
                }

                if (this.PackageManager.CheckPermission("android.permission.CAMERA", this.PackageName) != Permission.Granted)
                {
                    this.Logger.Information(string.Format("{0} requesting permission Camera", this.GetType()), null, "OnObtainRequiredPermissions");
                    required.Add("android.permission.CAMERA");
                }

                Logger.Information(string.Format("{0} requesting all permissions", this.GetType()), null, "OnObtainRequiredPermissions");
                // When all three permissions are already granted the list is empty and no request
                // is made.
                if (required.Count > 0)
                {
                    this.RequestPermissions(required.ToArray(), 1);
                    foreach (string permission in required)
                    {
                        // Logs each requested permission's state as read right after the request
                        // call has been issued.
                        this.Logger.Information(string.Format("{0} Verifying permission {1}:{2}", this.GetType(), permission, this.PackageManager.CheckPermission(permission, this.PackageName)), null, "OnObtainRequiredPermissions");
                    }
                }
            });
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Turns a remote notification message received through the messenger into a system
        /// notification; tapping it relaunches the app with the project details as an extra. Each
        /// notification is posted with a fresh random tag, so notifications accumulate instead of
        /// replacing one another.
        /// </summary>
        public void HandleRemoteNotificationMessageEvent(RemoteNotificationProjectMessage message) // Intentionally un-sealed for use by child class.
        {
            System.Console.WriteLine(">>OnMessageReceived");

            // Build an Intent That will open the app and then launch a specific page
            Intent intent = this.PackageManager.GetLaunchIntentForPackage(this.PackageName);
            // The extra is a three-item string array in fixed order: project UID, project name,
            // action name. Any reader of the "Notification" extra depends on that order.
            intent.PutExtra("Notification", new string[] { message.ProjectUid, message.ProjectName, Enum.GetName(typeof(RemoteNotificationAction), message.Action) });
            // See: https://stackoverflow.com/questions/15192294/android-using-custom-intent-to-launch-app-initialavtivity/15192541#15192541
            intent.AddFlags(ActivityFlags.ClearTop);
            // A distinct request code per notification gives each one its own pending intent, so
            // tapping it carries the extras of its own message.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, System.Guid.NewGuid().GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);

            NotificationManager notificationManager = this.GetSystemService(Context.NotificationService) as NotificationManager;

            // The title format is "<type name> : <project name>"; Enum.GetName returns null for a
            // value with no named member, and string.Format prints that as empty.
            string title = string.Format("{0} : {1}", Enum.GetName(typeof(RemoteNotificationType), message.NotificationType), message.ProjectName);

            // Build the notification:
            Notification notification = new Notification.Builder(this)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetTicker(title)
                .SetContentText(Enum.GetName(typeof(RemoteNotificationAction), message.Action))
                .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            // Publish the notification:
            notificationManager.Notify(System.Guid.NewGuid().ToString(), 1, notification);

            Console.WriteLine("<<OnMessageReceived");
        }

        /// <summary>
        /// Serialises any object to JSON with Json.NET's default settings.
        /// </summary>
        public string SerializeObject(object notificationMessage)
        {
            string json = JsonConvert.SerializeObject(notificationMessage);
            return json;
        }

        #endregion

        #region Protected methods to override

        /// <summary>
        /// Runs first among the hooks; overrides must leave Ioc set because the Android
        /// bootstrapper and every later step use it.
        /// </summary>
        protected virtual void OnInitPrebootstrap()
        {
            this.BootStrapHelper.OnInitPrebootstrap();
            this.Ioc = this.BootStrapHelper.Ioc;  // All inheritors expect this to be initialized in our inittialzie phase
        }

        protected virtual void OnDefineApplicationConstants()
        {
            this.BootStrapHelper.OnDefineApplicationConstants();
        }

        /// <summary>
        /// Creates the logger from the Android bootstrapper using the package name, then attaches a
        /// file writer and a console writer. The same file writer instance is also registered in
        /// the container as IFileLogWriterSync.
        /// </summary>
        protected virtual void OnInitLogging()
        {
            this.Logger = AppShellAndroidBootstrapper.RegisterLogger(this.Application.ApplicationInfo.PackageName);
            FileLogWriterNLog fileLogger = new FileLogWriterNLog(this.Logger.LoggingAsAppName);
            this.Ioc.Register<IFileLogWriterSync>(() => fileLogger);

            this.Logger.RegisterWriter(fileLogger);  // If you fail to register the writer, we cannot log from this point on.
            // The console writer is given the file writer's log file name.
            this.Logger.RegisterWriter(new ConsoleLogWriter(fileLogger.GetLogFileName()));
        }

        protected virtual void OnBootstrapAppShellAndroid()
        {
            this.AppShellAndroidBootstrapper.Run(this);
        }

        /// <summary>
        /// Subscribes this activity to RemoteNotificationProjectMessage through the container's
        /// messenger; the messenger must already be registered, which is why this runs after the
        /// Android bootstrap.
        /// </summary>
        protected virtual void OnSetupNotificationReceived()
        {
            this.Ioc.GetInstance<IMessenger>().Register<RemoteNotificationProjectMessage>(this, this.HandleRemoteNotificationMessageEvent);
        }

        /// <summary>
        /// Creates the cross-platform bootstrapper first, since every registration step below calls
        /// through BootStrapHelper.AppShellXamarinFormsBootstrapper. It then registers services,
        /// data access and view models in that order before reading the results back.
        /// </summary>
        protected virtual void OnCreateAppShellCrossPlatformFeatures()
        {
            BootStrapHelper.OnCreateCrossPlatformBootstrapper();
            OnRegisterXfRequiredServices();
            OnRegisterXfInjectableServices();
            OnRegisterRepositories();
            OnRegisterSyncOperations();
            OnRegisterSqlDb();
            OnRegisterDalManager();
            OnRegisterDalBusinessModels();
            OnRegisterXfViewModels();

            this.AppShellXamarinFormsBootstrapper = this.BootStrapHelper.AppShellXamarinFormsBootstrapper;

            // The cast assumes the registered INavigationService is the concrete
            // NavigationService; any other implementation throws InvalidCastException.
            this.NavService = (NavigationService)this.Ioc.GetInstance<INavigationService>();

            // Passes the current culture, together with the app label and package version name
            // from the package manager, to the cross-platform bootstrapper.
            ILocalizeService<Translations> lang = this.Ioc.GetInstance<ILocalizeService<Translations>>();
            CultureInfo ci = lang.GetCurrentCultureInfo();
            global::Android.Content.Context context = this.ApplicationContext;
            ApplicationInfo appInfo = context.PackageManager.GetApplicationInfo(context.PackageName, 0);
            string appName = context.PackageManager.GetApplicationLabel(appInfo);
            string version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            this.AppShellXamarinFormsBootstrapper.RegisterCurrentCulture(ci, version, appName);
        }

        protected virtual void OnRegisterXfInjectableServices()
        {
            this.Logger.Information(string.Format("{0} about to register injectable XF services.", this.GetType()), null, "OnRegisterXfInjectableServices");
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterInjectableServices();
        }

        protected virtual void OnRegisterXfRequiredServices() // Intentionally NOT sealed - can be overridden in the rare cases.
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterServices();
            this.Logger.Information(string.Format("{0} registered required cross platform services.", this.GetType()), null, "OnRegisterXfRequiredServices");
        }

        protected virtual void OnRegisterRepositories()
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterRepositories();
        }

        protected virtual void OnRegisterSyncOperations()
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterSyncOperations();
        }

        protected virtual void OnRegisterSqlDb()
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterSqlDb();
        }

        protected virtual void OnRegisterDalManager()
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterDalManager();
        }

        protected virtual void OnRegisterDalBusinessModels()
        {
            this.BootStrapHelper.AppShellXamarinFormsBootstrapper.RegisterBusinessModels();
        }

        protected virtual void OnRegisterXfViewModels()
        {
            Bootstrapper xfBootstrapper = this.BootStrapHelper.AppShellXamarinFormsBootstrapper;

            xfBootstrapper.RegisterViewModels();
        }

        protected virtual void OnRegisterThirdPartyLibs()
        {
            AppShellAndroidBootstrapper.RegisterThirdPartyComponents(null);
        }

        /// <summary>
        /// The helper builds the drawer view model, which is cast to the AppShell2 interface.
        /// Drawing happens separately in OnCreate once the home screen exists.
        /// </summary>
        protected virtual void OnBuildDrawerMenu()
        {
            this.BootStrapHelper.OnBuildDrawerMenu();
            this.DrawerPageViewModel = (IAppShell2DrawerPageViewModel)this.BootStrapHelper.DrawerPageViewModel;
        }

        /// <summary>
        /// Not virtual, so the drawing step stays fixed while the build step can be overridden.
        /// </summary>
        protected void DrawDrawerMenu()
        {
            this.BootStrapHelper.DrawDrawerMenu();
        }

        protected virtual void OnBuildHomeScreen()
        {
            this.BootStrapHelper.OnBuildHomeScreen();
            this.HomePageViewModel = (IAppShell2HomePageViewModel)this.BootStrapHelper.HomePageViewModel;
        }

        protected virtual void OnBuildSettingsPage()
        {
            this.BootStrapHelper.OnBuildSettingsPage();
        }

        /// <summary>
        /// Both Rogue steps are skipped entirely when ApplicationConstants.DisableRogue is true;
        /// overrides that call base keep that switch.
        /// </summary>
        protected virtual void OnConfigureRogueSoftwareUpdates()
        {
            if (!ApplicationConstants.DisableRogue)
            {
                this.BootStrapHelper.OnConfigureRogueSoftwareUpdates();
            }
        }

        protected virtual void OnConfigureRogueModules()
        {
            if (!ApplicationConstants.DisableRogue)
            {
                this.BootStrapHelper.OnConfigureRogueModules();
            }
        }

        /// <summary>
        /// Enables the Foundation logger with console output and initialises ZXing for both the
        /// Android scanner views and the Forms scanner. It then starts the auto-connect service
        /// with the package name.
        /// </summary>
        protected virtual void OnPostBootstrap()
        {
            LANLADOR.Foundation.Common.Logger.GetLogger().SetOutput(Console.Out);
            LANLADOR.Foundation.Common.Logger.GetLogger().SetLogEnabled(true);

            //  Zering library initialize if this zxing barcode scanning views will be used, otherwise it can be omitted
            ZXing.Mobile.MobileBarcodeScanner.Initialize(this.Application);

            // Zeroing library initialize if this zxing barcode scanning forms will be used, otherwise it can be omitted
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            this.Ioc.GetInstance<IAutoConnectService>().Connect(this.PackageName);
        }

        /// <summary>
        /// Runs after the Rogue steps and before the Forms App is loaded, copying the About view
        /// model and Rogue software items from the helper.
        /// </summary>
        protected virtual void OnBuildAboutScreen()
        {
            this.BootStrapHelper.OnBuildAboutScreen();
            this.AboutPageViewModel = this.BootStrapHelper.AboutPageViewModel;
            this.RogueSoftwareAboutPageItems = this.BootStrapHelper.RogueSoftwareAboutPageItems;
        }

        /// <summary>
        /// Subclass hook called after LoadApplication, for initialisation that needs the loaded
        /// Forms App.
        /// </summary>
        protected abstract void OnPerformAppSpecificInits();

        /// <summary>
        /// Called right after OnDefineApplicationConstants, when Ioc exists but the Android
        /// bootstrapper and Logger do not yet.
        /// </summary>
        protected abstract void OnRegisterForNotifications();
        /// <summary>
        /// Called right after logging is set up, so implementations can use Logger, but before the
        /// Android bootstrapper has run.
        /// </summary>
        protected abstract void OnRegisterCrashReporting();

        #endregion
    }
}
