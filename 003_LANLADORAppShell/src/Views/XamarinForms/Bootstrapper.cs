/*
 * Wires the app's dependency container at startup through the single IAtlasIoc held in _ioc. Run
 * registers, in this order, the messenger, services, repositories, sync operations, the SQLite
 * database, the DAL manager, business models and view models. The order matters because some steps
 * resolve what earlier ones registered: RegisterDalManager resolves the repositories and the limit
 * sync operation, and RegisterServices resolves the localization manager at once. Other public
 * methods are not called by Run and must be invoked by the host: application constants, navigation
 * pages, culture, default settings and the home page. Most steps are virtual, so a subclass can
 * replace or extend any one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using System.Globalization;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity;
using LANLADOR.AppShell.DAL;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using System.Collections.ObjectModel;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Repositories;
using LANLADOR.AppShell.DAL.MitetoClient;
using System.Diagnostics.CodeAnalysis;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.BusinessModels;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.ViewModels.Dialogs;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    /// <summary>
    /// Holds the container and exposes each registration step as its own method so hosts and
    /// subclasses can compose startup.
    /// </summary>
    public class Bootstrapper
    {
        #region attributes

        /// <summary>
        /// Every Register, IsRegistered and GetInstance call in this class goes through this
        /// container; it is readonly and set once by the constructor.
        /// </summary>
        private readonly IAtlasIoc _ioc;
        /// <summary>
        /// Set only when RegisterInjectableServices finds no IMessenger yet; the registered factory
        /// reads this field at resolve time, and it stays null if a messenger was already
        /// registered elsewhere.
        /// </summary>
        private IMessenger _messenger;

        #endregion

        #region constructors

        /// <summary>
        /// Chains to AtlasIoc.Default, so every parameterless Bootstrapper shares the process-wide
        /// default container.
        /// </summary>
        public Bootstrapper()
            : this(AtlasIoc.Default)
        {
        }

        public Bootstrapper(IAtlasIoc iocEngine)
        {
            // No null check: a null engine is stored as is and fails with NullReferenceException
            // at the first container call in Run.
            _ioc = iocEngine;
        }

        #endregion

        #region methods

        /// <summary>
        /// subclasses must call this before they try to consume anything registered.
        /// </summary>
        public virtual void Run()
        {
            // injected services must be registered first, because everything else may consume it
            this.RegisterInjectableServices();

            // Runs before the repositories because it resolves ILocalizeResourceManager
            // immediately and may resolve IRemoteNotificationService through
            // ServiceLocator.Current, which must already be configured.
            this.RegisterServices();

            // Repositories must be registered before RegisterDalManager; otherwise each of its try
            // blocks catches an ActivationException and only logs a warning, leaving the DAL
            // manager without that repository.
            this.RegisterRepositories();

            // ILimitSyncOperation registered here is resolved in RegisterDalManager together with
            // the limit repository, so this step must also come first.
            this.RegisterSyncOperations();

            // Registered before the DAL manager step, so a repository or DalManager that takes
            // SqliteDb in its constructor can be built when RegisterDalManager resolves it.
            this.RegisterSqlDb();

            // Resolves and wires repositories, so it must follow the three registration steps
            // above.
            this.RegisterDalManager();

            this.RegisterBusinessModels();

            this.RegisterViewModels();
        }

        /// <summary>
        /// Register all objects we might want to inject as factory functions that just return the instance they were created with.
        /// </summary>
        public virtual void RegisterInjectableServices()
        {
            // There is no reason to register this multiple times, as the object is already singleton
            if (!_ioc.IsRegistered<IMessenger>())
            {
                // Messenger.Default is MVVM Light's process-wide messenger, so resolving
                // IMessenger yields the same instance that code using Messenger.Default directly
                // sees.
                _messenger = Messenger.Default;
                // The factory closes over the field rather than the value, returning whatever
                // _messenger holds when IMessenger is resolved.
                _ioc.Register<IMessenger>(() => _messenger);
            }
        }

        /// <summary>
        /// Register all classes that inherit from ISyncOperation<> to resolve using the IAtlasIoc
        /// </summary>
        public virtual void RegisterSyncOperations()
        {
            // IAccountOperation is only registered; unlike ILimitSyncOperation, nothing in this
            // class resolves it.
            _ioc.Register<IAccountOperation, AccountOperation>();
            _ioc.Register<ILimitSyncOperation, LimitSyncOperation>();
        }

        public virtual void RegisterSqlDb()
        {
            // Skips registration when a SqliteDb is already present, for example from a subclass,
            // so that earlier registration is kept.
            if (!_ioc.IsRegistered<SqliteDb>())
            {
                // Registered as a concrete class, so consumers resolve SqliteDb by its own type
                // rather than through an interface.
                _ioc.Register<SqliteDb>();
            }
        }


        /// <summary>
        /// this function allows to receive configured settings for each application
        /// </summary>
        public virtual void DefineApplicationConstants()
        {
            // CrossSettings.Current is the Plugin.Settings store for the running platform, exposed
            // globally through ApplicationConstants.
            ApplicationConstants.AppSettings = Plugin.Settings.CrossSettings.Current;

            // Only fills the base URL when it is null or empty, so a value already stored is kept
            // and MitetoEnvironment.MitetoEndpoint serves as the default.
            if (string.IsNullOrEmpty(ApplicationConstants.MitetoBaseUrl))
                ApplicationConstants.MitetoBaseUrl = MitetoEnvironment.MitetoEndpoint;

            // Unlike the base URL, both prefixes are overwritten on every call.
            ApplicationConstants.UriPrefix = "/api/v2";
            ApplicationConstants.CommonUriPrefix = "/api/common/v2";
        }

        public virtual void RegisterRepositories()
        {
            // Simple entities use the generic BaseRepository, the rest dedicated classes; of these
            // twelve registrations, only IFiberGroupResultProgressUpdate is not handed to the DAL
            // manager in RegisterDalManager.
            _ioc.Register<IRepository<Organization>, BaseRepository<Organization>>();
            _ioc.Register<IRepository<FiberMode>, BaseRepository<FiberMode>>();
            _ioc.Register<IRepository<LossThreshold>, BaseRepository<LossThreshold>>();
			_ioc.Register<ILimitRepository, LimitRepository>();
            _ioc.Register<IProjectRepository, ProjectRepository>();
            _ioc.Register<ITestTypeRepository, TestTypeRepository>();
            _ioc.Register<IFiberTypeRepository, FiberTypeRepository>();
            _ioc.Register<IRepository<PolarityType>, BaseRepository<PolarityType>>();
            _ioc.Register<IFiberGroupTestSetupRepository, FiberGroupTestSetupRepository>();
            _ioc.Register<IFiberGroupRepository, FiberGroupRepository>();
            _ioc.Register<ITestSetupRepository, TestSetupRepository>();
            _ioc.Register<IFiberGroupResultProgressUpdate, FiberGroupResultProgressUpdate>();
        }
        
        public virtual void RegisterDalManager()
        {
            // Registered and then resolved at once, so the repositories below are attached to the
            // instance resolved here.
            _ioc.Register<IDalManager, DalManager>();

            var dalManager = _ioc.GetInstance<IDalManager>();

            // Resolved outside the try blocks, so an ActivationException for ILogger is not caught
            // by them and ends RegisterDalManager before any repository is attached.
            ILogger logger = _ioc.GetInstance<ILogger>();

            // Each repository gets its own try block so that one missing or unresolvable
            // registration only produces a warning while the remaining repositories are still
            // attached, in the order written here.
            try
            {
                var organizationRepository = _ioc.GetInstance<IRepository<Organization>>();
                dalManager.Register(organizationRepository);
            }
            catch (ActivationException e)
            {
                // GetType() reports the runtime type, so a subclass name appears; the message
                // reads like "MyBootstrapper.RegisterDalManager NO DAL SUPPORT FOR
                // IRepository<Organization>: " followed by the exception text.
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IRepository<Organization>: {1}", GetType(), e);
                // When no logger resolved to a non-null value, the failure passes without any
                // trace.
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

			try
			{
				// Only ActivationException is caught in these blocks; any other exception thrown
				// while resolving or registering propagates out of RegisterDalManager and skips
				// the repositories after it.
				var projectRepository = _ioc.GetInstance<IProjectRepository>();
				dalManager.Register(projectRepository);
			}
			catch (ActivationException e)
			{
				var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IProjectRepository: {1}", GetType(), e);
				if (logger != null)
				{
                    logger.Warning(message, null, "RegisterDalManager");
                }
			}

            try
            {
                var polarityTypeRepository = _ioc.GetInstance<IRepository<PolarityType>>();
                dalManager.Register(polarityTypeRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IRepository<PolarityType>: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                // The fiber-group test setup repository is attached before the fiber-group
                // repository, following the written order rather than any dependency enforced
                // here.
                var fGroupTestSetupRepository = _ioc.GetInstance<IFiberGroupTestSetupRepository>();
                dalManager.Register(fGroupTestSetupRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IFiberGroupTestSetupRepository: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                var fGroupRepository = _ioc.GetInstance<IFiberGroupRepository>();
                dalManager.Register(fGroupRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IFiberGroupRepository: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                var typeRepository = _ioc.GetInstance<IFiberTypeRepository>();
                dalManager.Register(typeRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IFiberTypeRepository: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                var modeRepository = _ioc.GetInstance<IRepository<FiberMode>>();
                dalManager.Register(modeRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IRepository<FiberMode>: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }
				 
            try
            {
                var lossThresholdRepository = _ioc.GetInstance<IRepository<LossThreshold>>();
                dalManager.Register(lossThresholdRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR IRepository<LossThreshold>: {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                // The limit repository is the only one paired with a sync operation; both are
                // resolved before the call, so if either fails, neither is handed to the DAL
                // manager.
                var limitRepository = _ioc.GetInstance<ILimitRepository>();
                var limitSyncOperation = _ioc.GetInstance<ILimitSyncOperation>();
                // Uses the two-argument Register overload, in contrast to the single-argument
                // calls for the other repositories.
                dalManager.Register(limitRepository, limitSyncOperation);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR ILimitRepository and ILimitSyncOperation : {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                var testTypeRepository = _ioc.GetInstance<ITestTypeRepository>();
                dalManager.Register(testTypeRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR ITestTypeRepository : {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }

            try
            {
                var testSetupRepository = _ioc.GetInstance<ITestSetupRepository>();
                dalManager.Register(testSetupRepository);
            }
            catch (ActivationException e)
            {
                var message = string.Format("{0}.RegisterDalManager NO DAL SUPPORT FOR ITestSetupRepository : {1}", GetType(), e);
                if (logger != null)
                {
                    logger.Warning(message, null, "RegisterDalManager");
                }
            }
        }

        public virtual void RegisterServices()
        {
            _ioc.Register<IDialogService, DialogService>();
            // Passes true, like the file storage client below, whose comment describes immediate
            // creation at registration.
            _ioc.Register<IThreadHelperService, ThreadHelperService>(true);
            _ioc.Register<IProgressDialogService, ProgressDialogService>();
            _ioc.Register<IPostOfficeService, PostOfficeService>(true);

            // Connectivity is registered only when absent, so a platform bootstrap that already
            // supplied IConnectivity keeps its own.
            if (!_ioc.IsRegistered<IConnectivity>())
            {
                // The factory returns the plugin's CrossConnectivity.Current each time it is
                // resolved.
                _ioc.Register<Plugin.Connectivity.Abstractions.IConnectivity>(() => Plugin.Connectivity.CrossConnectivity.Current);
            }

            _ioc.Register<IRestClient, RestClient>();
            // Created here, before any Rogue connects, so that it registers its interface with the
            // Foundation services (registered by the platform bootstrap before this) and sees it come.
            _ioc.Register<IFileStorageClient, FileStorageClient>(true);
            // Registered with true and then resolved immediately, so the manager exists before any
            // view model reads translations.
            _ioc.Register<ILocalizeResourceManager<Translations>, LocalizeResourceManager<Translations>>(true);
            var mgr = _ioc.GetInstance<ILocalizeResourceManager<Translations>>();
            // Points the manager at the embedded resource base name for the Translations resources
            // in the AppCore assembly.
            mgr.SetResource("LANLADOR.AppShell.AppCore.Resources.Translations");

            // The remote notification registration only runs when a token is already stored;
            // without one it is left to code outside Run.
            if (!string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                // Resolved through the global ServiceLocator.Current rather than _ioc, so
                // IRemoteNotificationService must be reachable there before Run.
                ServiceLocator.Current.GetInstance<IRemoteNotificationService>().RegisterAsync();
            }

            // Registered last among the services; nothing in this method resolves it.
            _ioc.Register<IRogueConnectivityStateService, RogueConnectivityStateService>();
        }

        public virtual void RegisterViewModels()
        {

            // View models are only registered here; they are built when first resolved, by which
            // point their business models and services from earlier steps exist.
            _ioc.Register<IMitetoAddressViewModel, MitetoAddressViewModel>();
            _ioc.Register<IDeveloperModeViewModel, DeveloperModeViewModel>();
            _ioc.Register<IOpenSourceLicenseViewModel, OpenSourceLicenseViewModel>();
            _ioc.Register<IRogueConnectViewModel, RogueConnectViewModel>();
            _ioc.Register<IAboutControlViewModel, AboutControlViewModel>();
            _ioc.Register<IRogueCarrierControlViewModel, RogueCarrierControlViewModel>();

            _ioc.Register<IProjectListViewModel, ProjectListViewModel>();
            _ioc.Register<IProjectCreateEditViewModel, ProjectCreateEditViewModel>();

            // limits
            _ioc.Register<ILimitListViewModel, LimitListViewModel>();
            _ioc.Register<ILimitCreateViewModel, LimitCreateViewModel>();
            _ioc.Register<ILimitDetailsViewModel, LimitDetailsViewModel>();

            // test setups: the setup the create steps fill in
            _ioc.Register<TestSetupBase>();
            // Only the first create step has an interface; the second step is registered as its
            // concrete class.
            _ioc.Register<ITestSetupsCreateFirstViewModel, TestSetupsCreateFirstViewModel>();
            // Consumers must resolve TestSetupsCreateSecondViewModel by its class type because no
            // interface maps to it.
            _ioc.Register<TestSetupsCreateSecondViewModel>();
            _ioc.Register<ITestSetupsListViewModel, TestSetupsListViewModel>();
            _ioc.Register<ITestSetupsDetailsViewModel, TestSetupsDetailsViewModel>();

            _ioc.Register<IFileBrowserViewModel, FileBrowserViewModel>();
            // The wake-lock interface maps to a test view model, paired with the WakeLockTestPage
            // configured in RegisterNavigationService.
            _ioc.Register<IWakeLockViewModel, WakeLockTestViewModel>();

            _ioc.Register<ILoginViewModel, LoginViewModel>();
            _ioc.Register<IOrganizationViewModel, OrganizationViewModel>();

            _ioc.Register<IFiberGroupsListViewModel, FiberGroupsListViewModel>();
            _ioc.Register<IFiberGroupCreateViewModel, FiberGroupCreateViewModel>();

            _ioc.Register<IHeaderControlViewModel, HeaderControlViewModel>();
            _ioc.Register<ISettingsPageViewModel, SettingsPageViewModel>();
            _ioc.Register<IExternalComponentsListViewModel, ExternalComponentsListViewModel>();
            _ioc.Register<IAlreadyPairedViewModel, AlreadyPairedViewModel>();
            _ioc.Register<IInstallerViewModel, InstallerViewModel>();
            _ioc.Register<IDrawerComponentViewModel, DrawerComponentViewModel>();
            // RegisterHomeViewModel resolves this registration, so it can only run after
            // RegisterViewModels.
            _ioc.Register<IAppShell2HomePageViewModel, AppShell2HomeViewModel>();
            _ioc.Register<IAppShell2DrawerPageViewModel, AppShell2DrawerPageViewModel>();
            _ioc.Register<IAboutPageViewModel, AboutPageViewModel>();
            _ioc.Register<IWirelessConfigViewModel, WirelessConfigViewModel>();

            // Dialogs
            _ioc.Register<AlertDialogViewModel, AlertDialogViewModel>();

            // Settings page
            _ioc.Register<SettingsPageViewModel2, SettingsPageViewModel2>();

            // Preferences page
            _ioc.Register<PreferencesViewModel, PreferencesViewModel>();

            // Logging settings page
            _ioc.Register<LoggingSettingsViewModel, LoggingSettingsViewModel>();
            
            // Notifications settings page
            _ioc.Register<INotificationSettingsViewModel, NotificationSettingsViewModel>();
            // Registered with the notification settings view model that backs the
            // NotificationSettingsPage configured for navigation.
            _ioc.Register<INotificationsToggleControlViewModel, NotificationsToggleControlViewModel>();

            // Forgot password
            _ioc.Register<IForgotPasswordViewModel, ForgotPasswordViewModel>();
        }

        /// <summary>
        /// Registers nothing despite its name: it resolves the home page view model and runs its
        /// SetupHomePage command with the app's extra menu items, so RegisterViewModels and the
        /// services that view model needs must already be in place.
        /// </summary>
        public void RegisterHomeViewModel(ObservableCollection<MenuItem> appSpecificMenuItems)
        {
            var homeViewModel = _ioc.GetInstance<IAppShell2HomePageViewModel>();
            // Execute is invoked without checking CanExecute, so any guard in the command is not
            // consulted here.
            homeViewModel.SetupHomePage.Execute(appSpecificMenuItems);
        }

        /// <summary>
        /// Business models are registered before view models so that they exist when a view model
        /// resolves them.
        /// </summary>
        public virtual void RegisterBusinessModels()
        {
            _ioc.Register<IProjectListBusinessModel, ProjectListBusinessModel>();
            _ioc.Register<IProjectCreateEditBusinessModel, ProjectCreateEditBusinessModel>();

            _ioc.Register<ILimitListBusinessModel, LimitListBusinessModel>();
            _ioc.Register<ILimitDetailsBusinessModel, LimitDetailsBusinessModel>();
            _ioc.Register<ILimitCreateBusinessModel, LimitCreateBusinessModel>();

            _ioc.Register<ITestSetupCreateFirstBusinessModel, TestSetupCreateFirstBusinessModel>();
            _ioc.Register<ITestSetupsListBusinessModel, TestSetupsListBusinessModel>();

            _ioc.Register<IFiberGroupsListBusinessModel, FiberGroupsListBusinessModel>();
            _ioc.Register<IFiberGroupCreateBusinessModel, FiberGroupCreateBusinessModel>();
            
            // The account model is registered with true, the same flag used for the other services
            // created at registration.
            _ioc.Register<IAccountBusinessModel, AccountBusinessModel>(true);
            _ioc.Register<IOrganizationBusinessModel, OrganizationBusinessModel>();
        }

        /// <summary>
        /// Builds one NavigationService mapping page keys to page types; it resolves IMessenger
        /// from the container, so RegisterInjectableServices must have run first.
        /// </summary>
        public void RegisterNavigationService(Dictionary<string, Type> pagesDictionary = null)
        {
            // Constructed directly rather than through the container, so the page map lives only
            // on this instance.
            var nav = new NavigationService(_ioc.GetInstance<IMessenger>());

            nav.Configure(PageKey.ProjectListPageUrl, typeof(Pages.ProjectListPage));
            nav.Configure(PageKey.ProjectCreateEditPageUrl, typeof(Pages.ProjectCreateEditPage));

            nav.Configure(PageKey.LimitListPageUrl, typeof(Pages.LimitListPage));
            nav.Configure(PageKey.LimitCreatePageUrl, typeof(Pages.LimitCreatePage));
            nav.Configure(PageKey.LimitDetailsPageUrl, typeof(Pages.LimitDetailsPage));

            nav.Configure(PageKey.TestSetupsListPageUrl, typeof(Pages.TestSetupsListPage));
            nav.Configure(PageKey.TestSetupsCreateFirstPageUrl, typeof(Pages.TestSetupsCreateFirstPage));
            nav.Configure(PageKey.TestSetupsCreateSecondPageUrl, typeof(Pages.TestSetupsCreateSecondPage));
            nav.Configure(PageKey.TestSetupsDetailPageUrl, typeof(Pages.TestSetupsDetailPage));

            nav.Configure(PageKey.FiberGroupsListPageUrl, typeof(Pages.FiberGroupsListPage));

            nav.Configure(PageKey.FiberGroupCreatePageUrl, typeof(Pages.FiberGroupCreatePage));

            nav.Configure(PageKey.LoginPageUrl, typeof(Pages.LoginPage));
            nav.Configure(PageKey.OrganizationPageUrl, typeof(Pages.OrganizationPage));

            nav.Configure(PageKey.SettingsPageUrl, typeof(Pages.SettingsPage2));
            nav.Configure(PageKey.ConnectPageUrl, typeof(RogueConnectPage));
            nav.Configure(PageKey.AlreadyPairedPage, typeof(AlreadyPairedPage));
            nav.Configure(PageKey.HelpPageUrl, typeof(HelpPage));
            nav.Configure(PageKey.ExternalComponentListPageUrl, typeof(Pages.ExternalComponentListPage));
            nav.Configure(PageKey.InstallerPageURL, typeof(Pages.InstallerPage));
            nav.Configure(PageKey.FileBrowserPageURL, typeof(Pages.FileBrowserPage));
            nav.Configure(PageKey.WakeLockPageURL, typeof(Pages.WakeLockTestPage));
            nav.Configure(PageKey.AppShell2HomePage, typeof(Pages.AppShell2HomePage));
            // The master-detail shell page shares the same key table as the content pages it
            // hosts.
            nav.Configure(PageKey.AppShell2MasterDetailPage, typeof(Pages.AppShell2MasterDetail));
            nav.Configure(PageKey.AboutPage, typeof(Pages.AboutPage));

            // Page urls for each page that is a child of Settings
            nav.Configure(PageKey.PreferencesPageUrl, typeof(Pages.PreferencesPage));
            // Settings child pages are configured like any other page; hierarchy exists only in
            // how the settings list links to them.
            nav.Configure(PageKey.LoggingSettingsPageUrl, typeof(Pages.LoggingSettingsPage));
            nav.Configure(PageKey.NotificationSettingsPageUrl, typeof(Pages.NotificationSettingsPage));
            nav.Configure(PageKey.ForgotPasswordPage, typeof(Pages.ForgotPasswordPage));
            nav.Configure(PageKey.WirelessConfigPage, typeof(Pages.WirelessConfigPage));

            // Overrides
            if (pagesDictionary != null && pagesDictionary.Any())
            {
                foreach (var pair in pagesDictionary)
                {
                    nav.Configure(pair.Key, pair.Value);
                }
            }

            // The factory always returns this same nav instance, so every consumer shares one page
            // map.
            _ioc.Register<INavigationService>(() => nav);
        }

        /// <summary>
        /// Stores culture and version in the global ApplicationConstants; callers should run it
        /// before code reads those values.
        /// </summary>
        public void RegisterCurrentCulture(CultureInfo _cultureInfo, string _versionNumber, string _appName)
        {
            ApplicationConstants.CultureInfo = _cultureInfo;
            
            ApplicationConstants.VersionNumber = _versionNumber;
        }
        
        public void RegisterDefaultSettings()
        {
            // Always true, so the logging entry is always flagged as a debug setting.
            bool displaySettings = true;
            var settingsList = new List<SettingItem>
            {
                new SettingItem
                {

                    // Only this entry's name comes from the Translations resources; the other
                    // names are literal strings.
                    Name = Translations.LoggingTitle,
                    PageUrl = PageKey.LoggingSettingsPageUrl,
                    DebugSetting = displaySettings
                },

                new SettingItem
                {
                    Name = "About this app...",
                    PageUrl = PageKey.AboutPage,
                    AutomationId = "settings/about-screen"
                },

                new SettingItem
                {
                    Name = "Notification",
                    PageUrl = PageKey.NotificationSettingsPageUrl,
                }
            };

            // Each call of the factory builds a new SettingsService, but all of them share this
            // one settingsList instance.
            _ioc.Register<ISettingsService>(() => new SettingsService(settingsList));
        }
		#endregion
		}
		}
