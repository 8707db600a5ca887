/*
 * Builds the app's object graph at startup and then starts the hardware layer, the device
 * connection and user sign-in. It registers services, repositories, view models and fragments into
 * three containers: the service locator's SimpleIoc container, a legacy SimpleDI singleton and an
 * AppShell AtlasIoc container. Run is the full path and MiniInit a reduced one, and the static
 * IsInitialized and MiniInited flags let Run skip the steps MiniInit already did. Order matters:
 * core services set the shared context, preferences and loggers that later steps read. Several
 * factories capture static fields such as the navigation, progress and sync services, which are
 * assigned only later. Foundation initialization runs on a background task that waits a bounded
 * time for its callbacks, so connection start-up can finish after Run returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Preferences;
using CommonServiceLocator;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.Android;
using LANLADOR.AppShell.Views.Android.Services;
using LANLADOR.AppShell.Views.XamarinForms;
using LANLADOR.AppShell.Views.XamarinForms.Pages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.Foundation.Android;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Mapper;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.RoguePlatform.CoreServices.Android;
using AtdSerializer;
using Foundation.Utils;
using Foundation.Utils.Logging;
using Gemini.Activities;
using Gemini.Client;
using Gemini.DependencyInjection;
using Gemini.Devices;
using Gemini.Fragments.DialogFragments;
using Gemini.Fragments.Limits;
using Gemini.Fragments.Preferences;
using Gemini.Fragments.SetupTest;
using Gemini.Fragments.Test;
using Gemini.Logging;
using Gemini.Olts;
using Gemini.Playground;
using Gemini.Preferences;
using Gemini.Providers;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Services.Sync;
using Gemini.Shared.Licensing;
using Gemini.Shared.Logger;
using Gemini.Shared.Security;
using Gemini.Shared.Services;
using Gemini.Test;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Gemini.Shared;
using ScreenNames = Gemini.ScreenNames;
using Application = Android.App.Application;
using AutoConnectService = LANLADOR.RoguePlatform.CoreServices.AutoConnectService;
using Debug = Android.Util.Log;
using Environment = Android.OS.Environment;
using ILogger = Gemini.Services.ILogger;
using Logger = LANLADOR.Foundation.Common.Logger;
using TCPConnectionService = LANLADOR.RoguePlatform.CoreServices.TCPConnectionService;
using Translations = LANLADOR.AppShell.Kernel.AppCore.Resources.Translations;
using IFileService = Gemini.Services.IFileService;
using FileService = Gemini.Services.FileService;
using IRestClient = Gemini.Client.IRestClient;
using RestClient = Gemini.Client.RestClient;
using IProgressDialogService = Gemini.Services.IProgressDialogService;
using ProgressDialogService = Gemini.Services.ProgressDialogService;
using NavigationService = GalaSoft.MvvmLight.Views.NavigationService;
using INavigationService = LANLADOR.AppShell.Services.Interfaces.INavigationService;
using SettingItem = LANLADOR.AppShell.BusinessModels.SettingItem;
using PageKey = LANLADOR.AppShell.ViewModels.PageKey;
using SettingsPageViewModel2 = LANLADOR.AppShell.ViewModels.SettingsPageViewModel2;
using LoggingSettingsViewModel = LANLADOR.AppShell.ViewModels.LoggingSettingsViewModel;
using OpenSourceLicenseViewModel = LANLADOR.AppShell.ViewModels.OpenSourceLicenseViewModel;
using ILimitSyncOperation = Gemini.Services.Sync.ILimitSyncOperation;
using LimitSyncOperation = Gemini.Services.Sync.LimitSyncOperation;
using SyncAdapter = Gemini.Services.SyncAdapter;
using INotificationBuilderService = LANLADOR.AppShell.Services.Interfaces.INotificationBuilderService;
using NotificationBuilderService = LANLADOR.AppShell.Services.Android.NotificationBuilderService;
using PushyNotificationService = Gemini.Services.PushyNotificationService;
using LANLADOR.AppShell.AppCore;

namespace Gemini
{
    /// <summary>
    /// Bootstrapper (E.g. Initializer)
    /// Registers the app's services with the service locator.
    /// </summary>
    public class Bootstrapper
    {
        /// <summary>
        /// Service/object access is shared between android and iOS using MvvmLight's Simple IOC.
        /// The critical piece is the "Bootstrapper" class which instantiates services and registers them with the app's 
        /// IOC
        /// </summary>
        private static SimpleIoc _container;

        /// <summary>
        /// Static and shared by all instances. The INavigationService factory registered in
        /// RegisterCoreServices returns whatever this holds when it is first resolved, and it is
        /// only assigned in CreateNavigationServices, so an earlier resolution gets null.
        /// </summary>
        private static NavigationService _nav;

        /// <summary>
        /// Set to an AndroidSystemLogger in RegisterCoreServices, or taken back from the locator
        /// when Run follows MiniInit. It is passed to the project repository and the project
        /// manager in the legacy container.
        /// </summary>
        private ILogger _logger;

        private static IPostOfficeService _postOfficeService;
        /// <summary>
        /// Registered with SimpleIoc through a factory before it is assigned. This works because
        /// the factory reads this static field when first resolved, not when registered.
        /// </summary>
        private static SyncAdapter _syncAdapter;
        /// <summary>
        /// Returned by the IProgressDialogService factory. Like _nav, it is only assigned in
        /// CreateNavigationServices.
        /// </summary>
        private static ProgressDialogService _progress;
        /// <summary>
        /// Key under which the cloud endpoint is kept. It is read from the default shared
        /// preferences and written back when the stored endpoint is migrated or defaulted.
        /// </summary>
        private const string _mitetoUrlPreference = "mitetoUrl";
        /// <summary>
        /// Set in InitializeLegacyDiContainer and initialized there only if Foundation is already
        /// up. Otherwise the background Foundation task initializes it after its wait.
        /// </summary>
        private static BaseDeviceManager _deviceManager;
        /// <summary>
        /// Assigned in RegisterCoreServices and reassigned from the container in
        /// StartConnectionService.
        /// </summary>
        private IPreferencesService _preferencesService;
        /// <summary>
        /// The app's own preferences file, opened in RegisterCoreServices.
        /// InitializeLegacyDiContainer reads this field, so core services must be registered before
        /// the legacy container is built.
        /// </summary>
        private ISharedPreferences _sharedPreferences;
        
        /// <summary>
        /// Context captured in RegisterCoreServices. InitAppShellLogger, BuildAppShellSettingsPage
        /// and the repositories of the legacy container all read it.
        /// </summary>
        private Context _context;
        private IContextService _contextService;

        /// <summary>
        /// Public and static, so it is process-wide. Run sets it, and both Run and MiniInit check
        /// it.
        /// </summary>
        public static bool IsInitialized;
        /// <summary>
        /// Set by MiniInit. Run checks it to skip the container, core, legacy and AppShell steps
        /// that MiniInit already performed.
        /// </summary>
        public static bool MiniInited = false;
        
        #region AppShell
        
        /// <summary>
        /// Set in InitAppShellLogger and read back from the container at the end of Run.
        /// StartConnectionService logs through it from the Foundation completion callback.
        /// </summary>
        private LANLADOR.AppShell.Services.Interfaces.ILogger AppShellLogger { get; set; }
        /// <summary>
        /// NLog-backed writer shared by both containers: it is registered in SimpleIoc in
        /// InitAppShellLogger and in AtlasIoc in RegisterAppShellServices.
        /// </summary>
        private IFileLogWriterSync  _appShellFileLogWriter;
        /// <summary>
        /// Assigned in ConfigureRogue and read by InitServices, so ConfigureRogue must run first.
        /// </summary>
        private IConfigurationService _configService;
        
        private const string DEFAULT_DATALINK = "bluetooth";
        /// <summary>
        /// Upper bound, in milliseconds, that the background Foundation task blocks waiting for the
        /// initialized or error callback before it carries on.
        /// </summary>
        private const int DEFAULT_FOUNDATION_INIT_TIME_MS = 1000;

        
        private AndroidBootstrapper AppShellAndroidBootstrapper { get; set; }
        #endregion

        #region LegacyDIContainer
        /// <summary>
        /// Exposes the process-wide SimpleDI singleton that InitializeLegacyDiContainer fills.
        /// </summary>
        public SimpleDI LegacyDI => SimpleDI.Instance;
        #endregion

        /// <summary>
        /// Runs all of the methods that initialize the App
        /// </summary>
        public void Run()
        {
            // The flag is set before any work, so a second call returns here even if the first one
            // threw part way through.
            if (IsInitialized)
            {
                Debug.Debug(GetType().ToString(), "[Bootstrapper].Run() Services are already initialized");
                return;
            }

            IsInitialized = true;
            Debug.Debug(GetType().ToString(), "[Bootstrapper].Run() Services being initialized"); 
            // A full Run builds the container and registers the core and general services. After
            // MiniInit those registrations already exist, so only the logger is fetched back.
            if (!MiniInited)
            {
                CreateContainer();
                RegisterObjects();
                RegisterCoreServices();
                RegisterServices();
            }
            else
            {
                // _logger is an instance field, so an instance that did not run
                // RegisterCoreServices itself takes the logger registered there.
                _logger = ServiceLocator.Current.GetInstance<ILogger>();
            }
            // The legacy container resolves the push notification service and the cloud client
            // registered above, so it must follow RegisterServices. Crash reporting then reads the
            // endpoint that the legacy step selects.
            if (!MiniInited)
            {
                InitializeLegacyDiContainer(_context);
                RegisterCrashReport();
                
                // These reduced view model and fragment sets are the ones MiniInit uses. The full
                // sets below are registered on both paths.
                RegisterViewModels_();
                RegisterFragments_();
            }
            Debug.Debug(GetType().ToString(), "[Bootstrapper].Run() Registering a couple of Fragments");
            _container.Register<EditFiberGroupDialogFragment, EditFiberGroupDialogFragment>();
            _container.Register<GeminiPreferenceFragment, GeminiPreferenceFragment>();
            
            // Registered on both paths. RegisterViewModels also creates the login view model at
            // once.
            RegisterViewModels();
            RegisterFragments();
            
            // The navigation and progress services must exist before screens are configured.
            // ConfigureRogue then sets _configService, which InitServices reads.
            CreateNavigationServices();
            RegisterScreens();
            ConfigureLicense();
            ConfigureRogue();
            InitServices();
            // The factory defers resolving the messenger and building the service until the
            // background Foundation task first asks for it.
            _container.Register<OLTSNotificationService>(
                () => new OLTSNotificationService(_container.GetInstance<IMessenger>()));
            // Must come after the legacy container setup and after InitServices and the
            // registration above, because the task reads _deviceManager and resolves
            // OLTSNotificationService, and Foundation's completion callback resolves the
            // auto-connect service; the task and the callback run in the background.
            InitalizeFoundation();
            // On the MiniInit path the AppShell features were already set up.
            if (!MiniInited)
            {
                InitAppShellFeatures(_context);
            }

            // Signs in from the locally stored account, using the account service created in the
            // legacy container.
            SignInUser();
            
            Debug.Debug(GetType().ToString(), "[Bootstrapper].Run() Sucessful Services initialization");
            // Needed on the path after MiniInit, where this instance's logger property was never
            // set.
            AppShellLogger = _container.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>();
            AppShellLogger.Debug("Turbo App initialization complete.", null, "Run");
        }
        
        public void MiniInit()
        {
            // A completed Run already covers everything MiniInit does, so there is nothing left to
            // do here.
            if (IsInitialized)
            {
                Debug.Debug(GetType().ToString(), "[Bootstrapper].MiniInit() Services are already initialized");
                return;
            }
            // A second MiniInit is likewise a no-op.
            if (MiniInited)
            {
                Debug.Debug(GetType().ToString(), "[Bootstrapper].MiniInit() Services are already initialized");
                return;
            }
            MiniInited = true;
            Debug.Debug(GetType().ToString(), "[Bootstrapper].MiniInit() Services being initialized"); 
            // Same order as the full path: container, core and general services, legacy container,
            // crash reporting, reduced view models and fragments, then AppShell features. Nothing
            // here starts Foundation, connections or sign-in.
            CreateContainer();
            RegisterObjects();
            RegisterCoreServices();
            RegisterServices();
            
            InitializeLegacyDiContainer(_context);
            RegisterCrashReport();
            
            RegisterViewModels_();
            RegisterFragments_();
            
            InitAppShellFeatures(_context);
            Debug.Debug(GetType().ToString(), "[Bootstrapper].MiniInit() Sucessful Services initialization");
        }

        private async void InitalizeFoundation()
        {
            // The method is async void, so Run() continues to InitAppShellFeatures and the rest
            // without waiting for this block; nothing started here may be assumed ready when
            // Run() returns.
            await Task.Factory.StartNew(() =>
            {
                // Lets either callback, which may fire on another thread, release the wait below.
                // It starts unsignalled.
                var reset = new System.Threading.ManualResetEvent(false);
                // Captured by both callbacks and read once, after the wait.
                var initialized = false;

                // On success the module service is created at once and auto-connect starts. If
                // this fires after the wait has timed out, the flag change is ignored, but the
                // registration and the connection still happen.
                FoundationManager.GetManager().SetOnInitializedCompleteListener(() =>
                {
                    initialized = true;
                    reset.Set();
                    _container.Register<IModuleService, ModuleService>(true);
                    StartConnectionService();
                });

                // The error callback also signals the event, so a failure ends the wait early
                // instead of after the full timeout.
                FoundationManager.GetManager().SetOnInitializedErrorListener((error, i) =>
                {
                    Logger.GetLogger().Log("Failed to inialize Foundation: {0}", error);
                    initialized = false;
                    reset.Set();
                });
                // Passes in the data link creator registered in InitConnectionRelatedServices.
                FoundationManager.GetManager().Initialize(_container.GetInstance<IDataLinkCreator>());
                // If the callback fires at 300 ms, the wait returns then with initialized true. If
                // it fires at 1500 ms, the wait returns at 1000 ms with initialized false, the
                // critical message is logged, and the later steps run anyway.
                reset.WaitOne(DEFAULT_FOUNDATION_INIT_TIME_MS);

                if (!initialized)
                {
                    Logger.GetLogger().Log("Critical error: Foundation failed to initalize");
                }
                // These steps run whether or not Foundation reported success.
                GeminiHardwareFactory.GetFactory().Initialize();
                // _deviceManager comes from InitializeLegacyDiContainer, which on both paths runs
                // before this task starts.
                if(_deviceManager != null)
                {
                    _deviceManager.Initialize();
                }
                var rogueDeviceSupportService = _container.GetInstance<IRogueDeviceSupportService>();
                // The null-conditional call skips initialization if the container hands back null.
                rogueDeviceSupportService?.Initalize(FoundationManager.GetManager());

                // The notification service that Run registered just before calling this method is
                // created on this first resolution and initialized.
                _container.GetInstance<OLTSNotificationService>().Init();
            });
        }

        private void ConfigureLicense()
        {
            // Resolves the licensing manager registered in RegisterServices and applies the basic
            // license level.
            var licensingManager = _container.GetInstance<LicensingManager>();

            licensingManager.ProcessLicense(Licenses.Basic);
        }
        private void ConfigureRogue()
        {
            _configService = _container.GetInstance<IConfigurationService>();
            var prefsService = _container.GetInstance<IPreferencesService>();
            // On a Foundation device, the configured serial number and IP address are stored as
            // the last Rogue device. StartConnectionService can later copy that serial into the
            // serial preference when the preference still holds its default.
            if (_configService.IsFoundation)
            {   
                // The serial number is passed to the constructor and again in the initializer. The
                // initializer runs after the constructor, so its value is the one kept.
                prefsService.PutLastRogueDevice(new Shared.RogueDevice(_configService.SerialNumber,_configService.IpAddress){SerialNumber = _configService.SerialNumber});
            }
        }

        /// <summary>
        /// Creates the navigation, progress dialog and post office services.
        /// </summary>
        private void CreateNavigationServices()
        {
            // Assigning these static fields is what makes the INavigationService and
            // IProgressDialogService factories from RegisterCoreServices return real instances.
            _nav = new NavigationService();
            _progress = new ProgressDialogService();
            // Resolves the messenger, the AppShell logger and the toast notification service from
            // the container at this point, not later.
            _postOfficeService = new PostOfficeService(_container.GetInstance<IMessenger>(), _container.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>(), _container.GetInstance<IToastNotificationService>());
        }

        private void RegisterScreens()
        {
            // Maps the pairing screen key to the activity that the MvvmLight navigation service
            // starts for it.
            _nav.Configure(ScreenNames.Pairing, typeof(RogueSelectActivity));
        }

        private void RegisterObjects()
        {
            _container.Register<GeminiEngineActivator, GeminiEngineActivator>();
        }

        /// <summary>
        /// Fragments registered on the full path only. The test setup and limit detail fragments
        /// pair with the view models of the same names in RegisterViewModels.
        /// </summary>
        private void RegisterFragments()
        {
            _container.Register<GeminiPreferenceFragment, GeminiPreferenceFragment>();
            _container.Register<TestSetupDetailsFragmentCert, TestSetupDetailsFragmentCert>();
            _container.Register<TestSetupDetailsFragmentOlts, TestSetupDetailsFragmentOlts>();
            _container.Register<TestSetupDetailsFragmentEFI, TestSetupDetailsFragmentEFI>();
            _container.Register<LimitDetailsOrlLossFragment, LimitDetailsOrlLossFragment>();
            _container.Register<LimitDetailsFiberLossFragment, LimitDetailsFiberLossFragment>();
            _container.Register<LimitDetailsTotalLossFragment, LimitDetailsTotalLossFragment>();
        }

        /// <summary>
        /// Manual-mode fragments; MiniInit registers only these.
        /// </summary>
        private void RegisterFragments_()
        {
            _container.Register<ManualOltsTestFragment, ManualOltsTestFragment>();
            _container.Register<ManualEndfaceInspectionTestFragment, ManualEndfaceInspectionTestFragment>();
            _container.Register<ManualOpmFragment, ManualOpmFragment>();
            _container.Register<ManualOrlFragment, ManualOrlFragment>();
            _container.Register<OlsTestPortFragment, OlsTestPortFragment>();
            _container.Register<ManualOlsFragment, ManualOlsFragment>();
        }

        private void RegisterViewModels()
        {
            _container.Register<SplashViewModel, SplashViewModel>();
            _container.Register<OlsTestPortViewModel, OlsTestPortViewModel>();
            _container.Register<RemoteModeViewModel, RemoteModeViewModel>();
            _container.Register<OrganizationSelectViewModel, OrganizationSelectViewModel>();
            _container.Register<DiscoveryViewModel, DiscoveryViewModel>();
            // The connection status view model is created immediately rather than on first
            // request.
            _container.Register<ConnectionStatusViewModel, ConnectionStatusViewModel>(true);
            _container.Register<HomeViewModel, HomeViewModel>();
            _container.Register<ManualOrlViewModel, ManualOrlViewModel>();
            _container.Register<ManualOpmViewModel, ManualOpmViewModel>();
            _container.Register<OltsTestFragmentViewModel, OltsTestFragmentViewModel>();
            _container.Register<PreferenceViewModel, PreferenceViewModel>();
            _container.Register<ReferencingActivityViewModel, ReferencingActivityViewModel>();
            _container.Register<ManualOltsTestViewModel, ManualOltsTestViewModel>();
            _container.Register<ManualOlsViewModel, ManualOlsViewModel>();
            _container.Register<ManualModeViewModel, ManualModeViewModel>();
            _container.Register<OpenSourceLicenseViewModel, OpenSourceLicenseViewModel>();
            _container.Register<FiberGroupListViewModel, FiberGroupListViewModel>();
            _container.Register<UpdateViewModel, UpdateViewModel>();
            _container.Register<HelpViewModel, HelpViewModel>();
            _container.Register<TestSetupDetailsViewModelCert, TestSetupDetailsViewModelCert>();
            _container.Register<TestSetupDetailsViewModelOlts, TestSetupDetailsViewModelOlts>();
            _container.Register<TestSetupDetailsViewModelEFI, TestSetupDetailsViewModelEFI>();
            _container.Register<LimitDetailsOrlLossViewModel, LimitDetailsOrlLossViewModel>();
            _container.Register<LimitDetailsViewModel, LimitDetailsViewModel>();
            _container.Register<LimitDetailsLossTypeViewModel, LimitDetailsLossTypeViewModel>();
            _container.Register<LimitDetailsFiberLossViewModel, LimitDetailsFiberLossViewModel>();
            _container.Register<RemoteSingleFiberModeViewModel, RemoteSingleFiberModeViewModel>();
            _container.Register<RemoteMpoModeViewModel, RemoteMpoModeViewModel>();
            _container.Register<EditFiberGroupDialogViewModel, EditFiberGroupDialogViewModel>();

            //appshell vms
            _container.Register<ILoginViewModel, LoginViewModel>(true);
            // The login view model is created immediately above, and that same instance is exposed
            // under the AppShell interface. If it does not implement that interface, the as cast
            // gives null and the factory returns null.
            LANLADOR.AppShell.ViewModels.Interfaces.ILoginViewModel asLoginVm =
                _container.GetInstance<ILoginViewModel>() as LANLADOR.AppShell.ViewModels.Interfaces.ILoginViewModel;
            _container.Register<LANLADOR.AppShell.ViewModels.Interfaces.ILoginViewModel>(() => asLoginVm);
            _container.Register<ILogoutViewModel, LogoutViewModel>();
            _container.Register<LANLADOR.AppShell.ViewModels.Interfaces.IForgotPasswordViewModel, LANLADOR.AppShell.ViewModels.ForgotPasswordViewModel>();
            _container.Register<DebugMPOSwitchViewModel, DebugMPOSwitchViewModel>();
            _container.Register<ShareResultsViewModel, ShareResultsViewModel>();
            _container.Register<ListScreenViewModel, ListScreenViewModel>();
            _container.Register<ProjectListViewModel, ProjectListViewModel>();
            _container.Register<TestSetupListViewModel, TestSetupListViewModel>();
            _container.Register<LimitListViewModel, LimitListViewModel>();
        }

        private void RegisterViewModels_()
        {
            // Reduced set used by MiniInit. A full Run registers it before the full set in
            // RegisterViewModels.
            _container.Register<SplashViewModel, SplashViewModel>();
            _container.Register<OlsTestPortViewModel, OlsTestPortViewModel>();
            _container.Register<ManualOrlViewModel, ManualOrlViewModel>();
            _container.Register<ManualOpmViewModel, ManualOpmViewModel>();
            _container.Register<ManualModeViewModel, ManualModeViewModel>();
            _container.Register<ManualOltsTestViewModel, ManualOltsTestViewModel>();
            _container.Register<ManualOlsViewModel, ManualOlsViewModel>();
            _container.Register<ManualModeViewModel, ManualModeViewModel>();
            _container.Register<OlsTestPortViewModel, OlsTestPortViewModel>();
            _container.Register<RemoteModeViewModel, RemoteModeViewModel>();
            _container.Register<HelpViewModel, HelpViewModel>();
        }
        
        private void RegisterServices()
        {
            //Initial Container registrations
            _container.Register<IQRCodeScannerService, QRCodeScannerService>();
            _container.Register<IFeedbackNotificationService, FeedbackNotificationService>();
            _container.Register<IEmulationModeService, EmulationModeService>();
            _container.Register<IOkDialogService, OkDialogService>();
            _container.Register<ISecurityManager, SecurityManager>();
            _container.Register<LicensingManager, LicensingManager>();
            _container.Register<BluetoothFileTransferObexService, BluetoothFileTransferObexService>();
            _container.Register<IRogueDeviceSupportService, RogueDeviceSupportService>();
            _container.Register<IContextService, ContextService>();
            _container.Register<IMarshalService, AndroidMarshalService>();
            _container.Register<ISubviewNavigationService, SubviewNavigationService>();
            _container.Register<IGeminiHardwareService, GeminiHardwareService>();
            _container.Register<IFileService, FileService>();
            _container.Register<IShareService, ShareService>();
            _container.Register<IReferenceSerializer, ReferenceSerializer>();
            _container.Register<ISharedPreferenceService, SharedPreferenceService>();
            _container.Register<StaticConfigurationService, StaticConfigurationService>();
            _container.Register<IGuardBandingService, GuardBandingService>();
            _container.Register<ILicenseUtility, LicenseUtility>();
            _container.Register<IProjectSyncOperation, ProjectSyncOperation>();
            _container.Register<ITestSetupSyncOperation, TestSetupSyncOperation>();
            _container.Register<ILimitSyncOperation, LimitSyncOperation>();
            _container.Register<IFeatureService, FeatureService>(true);
            _container.Register<IFoundationPlatformService, AndroidFoundationPlatformService>();
            _container.Register<ITimezoneService, TimezoneService>();
            // The context is fetched now and captured by the two factories below, so they build
            // from the context that is current at registration, not at resolution.
            var context = (Context) _container.GetInstance<IContextService>().GetCurrentContext();
            _container.Register<INotificationBuilderService>(() => NotificationBuilderService.Init(context));
            _container.Register<ITranslationService>(() => TranslationService.Init(context));

            // Uses IConfigurationService from RegisterCoreServices. A Foundation device uses Pushy
            // push notifications and starts listening at once; any other device gets
            // FcmNotificationService.
            if (_container.GetInstance<IConfigurationService>().IsFoundation)
            {
                Logger.GetLogger().Log("Bootstrapper.RegisterServices() running from Foundation device. Registered PushyNotificationService");
                _container.Register<IPushNotificationService, PushyNotificationService>();
                
                // Starts Pushy listening with the context captured above.
                ME.Pushy.Sdk.Pushy.Listen(context);
            }
            else
            {
                Logger.GetLogger().Log("Bootstrapper.RegisterServices() running from a NON-Foundation device. Registered GcmNotificationService");
                _container.Register<IPushNotificationService, FcmNotificationService>();
            }
            _container.Register<IProjectSyncOperation, ProjectSyncOperation>();
            _container.Register<ITestSetupSyncOperation, TestSetupSyncOperation>();
            _container.Register<ILimitSyncOperation, LimitSyncOperation>();
            
            _container.Register<IAtdSerializer, AtdSerializer.AtdSerializer>();
            _container.Register<ITurboAtdRepoService, TurboAtdRepoService>();
            _container.Register<ITurboAtdService, TurboAtdService>();
            
            // A single mapper instance is built, given its report mapping and shared through the
            // factory below, so every resolution gets the same mapper.
            var mapper = new MapperService();
            //Map from ATD lib Report (build-in, not saved in our dbase), to Shared.TurboAtdData
            mapper.Register<AtdSerializer.Model.Report, TurboAtdData>(new TurboAtdReportMapper());
            _container.Register<IMapper>(() => mapper);

            _container.Register<IShareResultsService, ShareResultsService>();
        }

        protected internal virtual void RegisterCoreServices()
        {
            // Registered first because the context read further down comes from this service.
            _container.Register<IContextService, ContextService>();
            _container.Register<IVersionService, VersionService>();

            // Registered on SimpleIoc.Default rather than _container; later code resolves it
            // through _container.
            SimpleIoc.Default.Register<IConfigurationService, ConfigurationService>();
            
            _container.Register<ILoggerFactory, LoggerFactory>();
            
            // Created before it is registered. The static Foundation logger is pointed at the same
            // object, which must implement IFoundationLogger or the cast throws
            // InvalidCastException.
            _logger = new AndroidSystemLogger();
            
            Logger.GetLogger().CustomLogger = (Foundation.IFoundationLogger)_logger;
            _container.Register<ILogger>(() => _logger);
            // These factories read the static fields when first resolved. _nav and _progress are
            // still unset during the first Run, so these two services work only after
            // CreateNavigationServices.
            _container.Register<GalaSoft.MvvmLight.Views.INavigationService>(() => _nav);
            _container.Register<IMessenger>(() => Messenger.Default);
            _container.Register<IProgressDialogService>(() => _progress);
            _container.Register<IRogueDeviceSupportService, RogueDeviceSupportService>();
            // Cross-platform plugin singletons, exposed here so that AppShell registrations can
            // forward to the same instances.
            _container.Register<Plugin.Connectivity.Abstractions.IConnectivity>(() => Plugin.Connectivity.CrossConnectivity.Current);
            _container.Register<Plugin.Settings.Abstractions.ISettings>(() => Plugin.Settings.CrossSettings.Current);

            // The context comes from the context service registered above. The rest of the class
            // relies on this field, including InitAppShellLogger, which is reached through
            // RegisterLoggingService below.
            _context = (Context) _container.GetInstance<IContextService>().GetCurrentContext();
            // Opens the app's own preferences file. The same object backs PreferencesService and
            // is also registered for direct use.
            _sharedPreferences = _context.GetSharedPreferences("gemini_state", FileCreationMode.Append);
            _preferencesService = new PreferencesService(_sharedPreferences, _container.GetInstance<Plugin.Settings.Abstractions.ISettings>());
            
            _container.Register<ISharedPreferences>(() => _sharedPreferences);
            _container.Register<IPreferencesService>(() => _preferencesService);
            // The same instance as IPreferencesService, exposed under a second interface. The cast
            // always succeeds because the object was constructed as a PreferencesService.
            _container.Register<IGenericPreferencesService>(()=>_preferencesService as PreferencesService);
            
            _container.Register<IRestClient, RestClient>();
            // Must follow the context assignment, because the AppShell logger is named after the
            // context's package.
            RegisterLoggingService();

           // The cloud client is created immediately. The legacy container later attaches an
           // account service to this same instance.
           _container.Register<IGalaxyClient, GalaxyClient>(true);

            _container.Register<CloudConnectionStateService, CloudConnectionStateService>(); 

        }

        protected internal virtual void RegisterLoggingService()
        {
            // A failure in the AppShell logger setup is printed and swallowed, so the Foundation
            // debug log below is still registered. In that case the AppShell logger may be missing
            // from the container.
            try
            {
               new LANLADOR.AppShell.Views.XamarinForms.Bootstrapper().DefineApplicationConstants();
               InitAppShellLogger();
            }
            catch (Exception e)
            {
              Console.WriteLine($"{GetType()}.RegisterLoggingService AppShell logger init failed={e}");
            }
            
            // Debug-level log service; the two writers added below send each entry to the console
            // and to the debug output.
            WeldaNiaLoggingService gwDebugLog = new WeldaNiaLoggingService(LANLADORLoggingLevel.Debug, true, null);
            ((IWeldaNiaLoggingServiceInternal)gwDebugLog).LogWriters.Add(Console.WriteLine);
            ((IWeldaNiaLoggingServiceInternal)gwDebugLog).LogWriters.Add(WeldaNiaLoggingService.DebugWriteLine);
            _container.Register<Foundation.Utils.Logging.IAFLFoundationLoggingService>(() => gwDebugLog);
            // Resolved back through the locator at once and used to write a first entry.
            ServiceLocator.Current.GetInstance<Foundation.Utils.Logging.IAFLFoundationLoggingService>().LogEntry("Completed injecting services (2nd log)", LANLADORLoggingLevel.Debug);
        }

        /// <summary>
        /// Takes the service locator's container that all
        /// services are registered into
        /// </summary>
        protected internal virtual void CreateContainer()
        {
            // The locator must already be backed by a SimpleIoc. Any other provider gives null
            // from the as cast, and start-up stops with an exception.
            _container = ServiceLocator.Current as SimpleIoc;
            if (_container == null)
            {
                throw new Exception("The IOC was messed up.");
            }
        }
        protected internal virtual void InitializeLegacyDiContainer(Context context)
        {
            Console.WriteLine("Injecting services");

            // The device manager gets this console logger, while the repositories and the project
            // manager use _logger.
            ILogger logger = new ConsoleLogger();
            var gwDebugLog = new WeldaNiaLoggingService(LANLADORLoggingLevel.Debug, true, null);
            ((IWeldaNiaLoggingServiceInternal)gwDebugLog).LogWriters.Add(Console.WriteLine);
            ((IWeldaNiaLoggingServiceInternal)gwDebugLog).LogWriters.Add(WeldaNiaLoggingService.DebugWriteLine);
            
            // Reads the default shared preferences; the endpoint chosen here feeds crash reporting
            // and ApplicationConstants.MitetoBaseUrl.
            var uri = PreferenceManager.GetDefaultSharedPreferences(context).GetString(_mitetoUrlPreference, "");
            // A stored endpoint equal to one specific old value is replaced by the default
            // endpoint and committed, so this migration happens only once. Any other non-empty
            // value is used as it stands.
            if (!string.IsNullOrEmpty(uri))
            {
                if (uri == "https://cloud-old.example")
                {
                    uri = "https://cloud-main.example";
                    var editor = PreferenceManager.GetDefaultSharedPreferences(context).Edit();
                    editor.PutString(_mitetoUrlPreference,uri);
                    editor.Commit();
                }
                
                GalaxyEnvironment.GalaxyEndpoint = uri;
            }
            // An empty or missing preference falls back to the default endpoint.
            if (string.IsNullOrEmpty(uri))
            {
               GalaxyEnvironment.GalaxyEndpoint = "https://cloud-main.example";
               _sharedPreferences.Edit().PutString(_mitetoUrlPreference, GalaxyEnvironment.GalaxyEndpoint);
            }

            // Both services must already be registered, by RegisterServices and
            // RegisterCoreServices respectively.
            var notificationService = _container.GetInstance<IPushNotificationService>();
            var galaxyClient = _container.GetInstance<IGalaxyClient>();
            
            // The account service and the cloud client reference each other. The client is built
            // first and then receives the service through its property.
            IAccountService accountService = new AccountService(context, galaxyClient, _container.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>(), _preferencesService, notificationService);
            galaxyClient.AccountService = accountService;

            var messenger = _container.GetInstance<IMessenger>();
            
            SimpleDI di = SimpleDI.Instance;
            // Repositories are built directly with the context and the messenger; the project
            // repository also gets _logger.
            var projectRepository = new ProjectRepository(context, _logger, messenger);
           
            // Created before the fiber group repository, which takes it as a constructor argument.
            var testSetupRepository = new TestSetupRepository(context, messenger);

            di.Add(testSetupRepository, typeof(TestSetupRepository));
            _container.Register<ITestSetupRepository>(()=>testSetupRepository);
            
            var limitRepository = new LimitRepository(context, messenger);
            var resultRepository = new ResultRepository(context, messenger);
            var fiberGroupRepository = new FiberGroupRepository(context, testSetupRepository, messenger);
            var referenceRepository = new ReferenceRepository(context, messenger);
            // The project manager is composed from five of the repositories above, so it shares
            // their instances.
            var projectManager = new ProjectManager(projectRepository, fiberGroupRepository, limitRepository, resultRepository, referenceRepository, _logger);      
            var softwareVersionRepository = new SoftwareVersionRepository(context, messenger);
            var audioService = new AudioService(context);

            // Built with the Foundation manager, which may not be initialized yet at this point.
            var deviceManager = new AndroidDeviceManager(context,  logger, FoundationManager.GetManager(), _container.GetInstance<IMessenger>());
            _deviceManager = deviceManager;
            // If Foundation is already up, the device manager is initialized now. Otherwise the
            // background task in InitalizeFoundation does it after its wait.
            if (FoundationManager.GetManager().IsInitialized)
            {
                _deviceManager.Initialize();
            }
           
            // Most objects are added under both their concrete type and their interface, so a
            // legacy lookup by either type finds the same instance.
            di.Add(deviceManager, typeof(IDeviceManager));
           
            di.Add(fiberGroupRepository, typeof(FiberGroupRepository));
            di.Add(fiberGroupRepository, typeof(IFiberGroupRepository));

            di.Add(testSetupRepository, typeof(ITestSetupRepository));
            
            
            di.Add(projectRepository, typeof(ProjectRepository));
            di.Add(projectRepository, typeof(IProjectRepository));

            di.Add(limitRepository, typeof(LimitRepository));
            di.Add(limitRepository, typeof(ILimitRepository));

            di.Add(resultRepository, typeof(ResultRepository));
            di.Add(resultRepository, typeof(IResultRepository));

            di.Add(referenceRepository, typeof(ReferenceRepository));
            di.Add(referenceRepository, typeof(IReferenceRepository));

            di.Add(projectManager, typeof(ProjectManager));
            di.Add(projectManager, typeof(IProjectManager));

            di.Add(softwareVersionRepository, typeof(SoftwareVersionRepository));

            // The legacy container receives a new AudioService, a different instance from the one
            // registered in SimpleIoc below.
            di.Add(new AudioService(context), typeof(IAudioService));

            di.Add(galaxyClient, typeof(IGalaxyClient));

            di.Add(accountService, typeof(IAccountService));
            
            di.Add(_sharedPreferences,typeof(ISharedPreferences));
            // Likewise a second PreferencesService over the same preferences file, separate from
            // _preferencesService.
            di.Add(new PreferencesService(_sharedPreferences, _container.GetInstance<Plugin.Settings.Abstractions.ISettings>()), typeof(IPreferencesService));
            // The instances built above are registered in SimpleIoc through factories, so both
            // containers hand out one object per repository.
            _container.Register<IDeviceManager>(()=>deviceManager);

            _container.Register<IFiberGroupRepository>(()=>fiberGroupRepository);
            
            _container.Register<IProjectRepository>(()=> projectRepository);
            

            _container.Register<ILimitRepository>(()=>limitRepository);

            
            _container.Register<IResultRepository>(()=>resultRepository);
            
            
            _container.Register<IReferenceRepository>(()=>referenceRepository);
            

            _container.Register<IProjectManager>(()=>projectManager);
            

            _container.Register<ISoftwareVersionRepository>(()=>softwareVersionRepository);
            

            _container.Register<IAudioService>(()=>audioService);
           

            _container.Register<IAccountService>(()=>accountService);
            

            // The factory reads the static field when it is resolved, so it returns the adapter
            // assigned on the next line. A resolution before that assignment would give null.
            _container.Register<SyncAdapter>(()=>_syncAdapter);
              
            // The sync adapter is given the legacy container itself, along with the context and
            // the AppShell logger.
            _syncAdapter = new SyncAdapter(context, true, di, _container.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>());
            di.Add(_syncAdapter, typeof(SyncAdapter));

            var dbHelper = new DatabaseHelper(context);
            _container.Register<DatabaseHelper>(()=>dbHelper);
            
            // Created immediately rather than on first request.
            _container.Register<LocalRepositoryChangeMonitorService>(true);
            

            Console.WriteLine("Completed injecting services");
            // Requires the log service registered in RegisterLoggingService.
            ServiceLocator.Current.GetInstance<Foundation.Utils.Logging.IAFLFoundationLoggingService>().LogEntry("Completed injecting services (2nd log)", LANLADORLoggingLevel.Info);
        }
        
        private void InitServices()
        {
            _container.GetInstance<BluetoothFileTransferObexService>().RegisterIntent();
            // Connection services are registered before the monitor states, which are created
            // through the same container.
            InitConnectionRelatedServices();
            InitRogueConnectionMonitor();
            
            // Created immediately, so the flag below is set on the shared instance. When the
            // device is not a Foundation device, that instance is told to look for a Rogue
            // connection.
            _container.Register<RogueSelectViewModel, RogueSelectViewModel>(true);
            if (!_configService.IsFoundation)
            {
                _container.GetInstance<RogueSelectViewModel>().LookingForRogueConnection = true;
            }
        }

        private void InitConnectionRelatedServices()
        {               
            // This data link creator is what InitalizeFoundation hands to the Foundation manager.
            _container.Register<IDataLinkCreator, AndroidDataLinkCreator>();
            // A method group used as the factory, so the Foundation manager singleton is fetched
            // when first resolved.
            SimpleIoc.Default.Register<IFoundationManager>(FoundationManager.GetManager);
            SimpleIoc.Default.Register<IFoundationPlatformService, AndroidFoundationPlatformService>();
            // The factory returns whatever DefaultAdapter gives, which on Android is null on a
            // device without Bluetooth.
            SimpleIoc.Default.Register(() => BluetoothAdapter.DefaultAdapter);
            SimpleIoc.Default.Register<AndroidBluetoothDiscoveryUtility, AndroidBluetoothDiscoveryUtility>();
            SimpleIoc.Default.Register<AndroidBluetoothPairingUtility, AndroidBluetoothPairingUtility>();
            SimpleIoc.Default.Register<AndroidBluetoothUnpairUtility, AndroidBluetoothUnpairUtility>();
            // The composite utility is built from the adapter, the current context and three
            // helpers, all resolved when it is first requested.
            SimpleIoc.Default.Register<IBluetoothUtility>(() => new AndroidBluetoothUtility(
                SimpleIoc.Default.GetInstance<BluetoothAdapter>(),
                (Context) SimpleIoc.Default.GetInstance<IContextService>().GetCurrentContext(),
                SimpleIoc.Default.GetInstance<AndroidBluetoothDiscoveryUtility>(),
                SimpleIoc.Default.GetInstance<AndroidBluetoothPairingUtility>(),
                SimpleIoc.Default.GetInstance<AndroidBluetoothUnpairUtility>()));
            SimpleIoc.Default.Register<ITCPUtility, AndroidTCPUtility>();
            SimpleIoc.Default.Register<ILocalSocketUtility, AndroidLocalSocketUtility>();
            SimpleIoc.Default.Register<IBluetoothConnectionService, BluetoothConnectionService>();
            SimpleIoc.Default.Register<ITCPConnectionService, TCPConnectionService>();
            SimpleIoc.Default.Register<ILocalConnectionService, LocalConnectionService>();
            SimpleIoc.Default.Register<IAutoConnectService, AutoConnectService>();
        }

        private void InitRogueConnectionMonitor()
        {
            SimpleIoc.Default.Register<ConnectionMonitorStateContext, ConnectionMonitorStateContext>();
            SimpleIoc.Default.Register<ConnectionMonitorStateFactory, ConnectionMonitorStateFactory>();
            // The factory is created now, so the state instances can be registered with it below.
            ConnectionMonitorStateFactory csf = SimpleIoc.Default.GetInstance<ConnectionMonitorStateFactory>();

            SimpleIoc.Default.Register<IConnectionParameterUtility, ConnectionParameterUtility>();
            SimpleIoc.Default.Register<AttemptConnectState, AttemptConnectState>();
            SimpleIoc.Default.Register<CheckConnectionState, CheckConnectionState>();
            SimpleIoc.Default.Register<CheckStatusChangedState, CheckStatusChangedState>();
            SimpleIoc.Default.Register<CleanSlateState, CleanSlateState>();
            SimpleIoc.Default.Register<ConnectionErrorState, ConnectionErrorState>();
            SimpleIoc.Default.Register<WaitingState, WaitingState>();
            
            // Each state is created immediately and registered with the factory under its type's
            // full name as the key.
            csf.RegisterState(SimpleIoc.Default.GetInstance<AttemptConnectState>(), typeof(AttemptConnectState).ToString());
            csf.RegisterState(SimpleIoc.Default.GetInstance<CheckConnectionState>(), typeof(CheckConnectionState).ToString());
            csf.RegisterState(SimpleIoc.Default.GetInstance<CheckStatusChangedState>(), typeof(CheckStatusChangedState).ToString());
            csf.RegisterState(SimpleIoc.Default.GetInstance<CleanSlateState>(), typeof(CleanSlateState).ToString());
            csf.RegisterState(SimpleIoc.Default.GetInstance<ConnectionErrorState>(), typeof(ConnectionErrorState).ToString());
            csf.RegisterState(SimpleIoc.Default.GetInstance<WaitingState>(), typeof(WaitingState).ToString());

            // The monitor is built on first resolution with the check-connection state, the shared
            // state context and the messenger.
            SimpleIoc.Default.Register<IRogueConnectionMonitor>(() =>
                new RogueConnectionMonitor(
                    SimpleIoc.Default.GetInstance<CheckConnectionState>(),
                    SimpleIoc.Default.GetInstance<ConnectionMonitorStateContext>(),
                    SimpleIoc.Default.GetInstance<IMessenger>()));
            // Resolves the same waiting state instance registered above and adds a Foundation
            // address trigger to it.
            SimpleIoc.Default.GetInstance<WaitingState>().AddWaitTrigger(new FoundationAddressTrigger());
        }

        private void StartConnectionService()
        {
            // Runs from the Foundation completion callback, on whatever thread that callback uses.
            var packageName = ((Context) ServiceLocator.Current.GetInstance<IContextService>().GetCurrentContext()).PackageName;
            
            _preferencesService = _container.GetInstance<IPreferencesService>();
            // Example: the serial preference still holds the default, and ConfigureRogue stored a
            // last device with serial X, so the preference becomes X. With no stored device, the
            // preference is left unchanged.
            if (_preferencesService.GetLastRogueDeviceSerialNumber() == PreferencesService.DEFAULT_DEVICE_SERIAL_NUMBER)
            {
                var rd = _preferencesService.GetLastRogueDevice();
                if (rd != null)
                {
                    AppShellLogger.Information($"{GetType()} updating LANLADOR.RoguePlatorm  previous serial # preference to {rd.SerialNumber}", null, "StartConnectionService");
                    _preferencesService.PutLastRogueDeviceSerialNumber(rd.SerialNumber);
                }
            }

            // Connect is given the app's package name read above.
            _container.GetInstance<IAutoConnectService>().Connect(packageName);
            AppShellLogger.Information($"{GetType()} Last Rogue Serial #={_container.GetInstance<IPreferencesService>().GetLastRogueDeviceSerialNumber()}", null, "StartConnectionService");
        }

        private void SignInUser()
        {
            _container.GetInstance<IAccountService>().FetchLocalAccountAndSignIn();
        }

        public void RegisterCrashReport()
        {
            // Crash reporting is attached only when the endpoint chosen in
            // InitializeLegacyDiContainer equals the production URL. Otherwise it is detached, so
            // other endpoints send no reports.
            if(GalaxyEnvironment.GalaxyEndpoint == GalaxyEnvironment.MitetoProductionUrl)
            {
                Mindscape.Raygun4Net.RaygunClient.Attach("RAYGUN_API_KEY");
                // Every outgoing report passes through the filter below first.
                Mindscape.Raygun4Net.RaygunClient.Current.SendingMessage += RaygunClient_SendingMessage;

            }
            else
            {
                //otherwise turn it off
                Mindscape.Raygun4Net.RaygunClient.Detach();
            }
        }

        #region RaygunHelpers
        private void RaygunClient_SendingMessage(object sender, Mindscape.Raygun4Net.RaygunSendingMessageEventArgs e)
        {
            // Cancels reports for two kinds of error: messages containing the socket read failure
            // text, and exceptions whose class name contains OperationCanceledException. All other
            // reports are sent.
            if (e.Message.Details.Error.Message.Contains("read failed, socket might closed or timeout"))
            {
                e.Cancel = true;
            }
            else if (e.Message.Details.Error.ClassName.Contains("System.OperationCanceledException"))
            {
                e.Cancel = true;
            }

        }
        #endregion
        
        private void InitAppShellLogger()
        {
            // AppShell's file service must be registered before the log reader resolves it below.
            _container.Register<LANLADOR.AppShell.Services.Interfaces.IFileService, LANLADOR.AppShell.Services.Android.FileService>();
            // The logger is named after the app's package, read from _context, so
            // RegisterCoreServices must have set that field first.
            AppShellLogger = new LANLADOR.AppShell.Services.Logger(_context.ApplicationInfo.PackageName);
            // The file writer is named from the logger's app name. It is both registered and
            // attached to the logger, so log entries reach the file.
            _appShellFileLogWriter = new LANLADOR.AppShell.Services.Android.FileLogWriterNLog(this.AppShellLogger.LoggingAsAppName);
            
            _container.Register<IFileLogWriterSync>(()=>this._appShellFileLogWriter);
            this.AppShellLogger.RegisterWriter(_appShellFileLogWriter);
            LANLADOR.AppShell.Services.Interfaces.IFileService localFileService = _container.GetInstance<LANLADOR.AppShell.Services.Interfaces.IFileService>();
            // The reader uses the same file service and the same logger.
            LANLADOR.AppShell.Services.Android.FileLogReader logReader = new LANLADOR.AppShell.Services.Android.FileLogReader(localFileService, AppShellLogger);

            _container.Register<LANLADOR.AppShell.Services.Interfaces.ILogReader>(()=>logReader);
            // Registered last, so the AppShell logger is in the container only if every step above
            // succeeded.
            _container.Register<LANLADOR.AppShell.Services.Interfaces.ILogger>(()=>AppShellLogger);
            
            AppShellLogger.Information("AppShell Logger initialization complete");
        }
        #region FromAppShellAndroidInit


        public void InitAppShellFeatures(Context context)
        {
            // Order matters: the context step sets the application constants, the services step
            // registers the AppShell navigation service, and the settings page then configures a
            // page on that navigation service.
            RegisterAppShellContext(context);
            
            //Services/AppShell Features
            RegisterAppShellServices();

            BuildAppShellSettingsPage();
        }
        
        private void RegisterAppShellContext(Context context)
        {
            // The resource manager is created immediately. The localize service is then resolved
            // to read the current culture.
            _container.Register<ILocalizeResourceManager<Translations>, LocalizeResourceManager<Translations>>(true);
            _container.Register<ILocalizeService<Translations>, LocalizeService<Translations>>();
            System.Globalization.CultureInfo cultureInfo =
                _container.GetInstance<ILocalizeService<Translations>>().GetCurrentCultureInfo();
            
            // The application label and version name are read from the package manager for this
            // app's own package.
            ApplicationInfo appInfo = context.PackageManager.GetApplicationInfo(context.PackageName, 0);
            
            string appName = context.PackageManager.GetApplicationLabel(appInfo);

            string versionNumber =
                context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            
            ApplicationConstants.AppSettings = _container.GetInstance<Plugin.Settings.Abstractions.ISettings>();
            ApplicationConstants.CultureInfo = cultureInfo;
            ApplicationConstants.VersionNumber = versionNumber;
            ApplicationConstants.ApplicationName = appName;
            // AppShell code takes its cloud base URL from the endpoint chosen in
            // InitializeLegacyDiContainer, so that step must come first.
            ApplicationConstants.MitetoBaseUrl = GalaxyEnvironment.GalaxyEndpoint;
        }


        private void RegisterAppShellServices()
        {
            // Keeps two containers in step. Services that AppShell code resolves from AtlasIoc are
            // registered there, and SimpleIoc gets forwarding factories so both containers return
            // the same instance.
            IAtlasIoc appShellDi = AtlasIoc.Default;

            _container.Register<IAtlasIoc>(()=>appShellDi);
            
            
            // The same writer instance that InitAppShellLogger registered in SimpleIoc.
            appShellDi.Register<IFileLogWriterSync>(()=>this._appShellFileLogWriter);
            _container.Register<INavigationService, LANLADOR.AppShell.Views.XamarinForms.Services.NavigationService>();
            
            _container.Register<ILocalizeService<Translations>, LocalizeService<Translations>>();
            
            appShellDi.Register<IAccountOperation, AccountOperation>();
            appShellDi.Register<LANLADOR.AppShell.DAL.MitetoClient.IRestClient, LANLADOR.AppShell.DAL.MitetoClient.RestClient>();
            // Forwarding in the other direction: AtlasIoc asks SimpleIoc for connectivity,
            // navigation, the logger and the active context.
            appShellDi.Register<Plugin.Connectivity.Abstractions.IConnectivity>(() => _container.GetInstance<Plugin.Connectivity.Abstractions.IConnectivity>());
            appShellDi.Register<LANLADOR.AppShell.Views.XamarinForms.Services.IProgressDialogService, LANLADOR.AppShell.Views.XamarinForms.Services.ProgressDialogService>();
            appShellDi.Register<LANLADOR.AppShell.Services.Interfaces.INavigationService>(()=>_container.GetInstance<INavigationService>());
            appShellDi.Register<IThreadHelperService, ThreadHelperService>(true);
            // A single toast service instance, shared by both containers.
            ToastNotificationService appShellToastService = new ToastNotificationService();
            appShellDi.Register<IToastNotificationService>(()=>appShellToastService);
            appShellDi.Register<LANLADOR.AppShell.Services.Interfaces.ILogger>(()=>_container.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>());
            
            //Gemini's GalaSoft calls gets redir'd back to AppShell's version
            _container.Register<IAccountOperation>(()=> appShellDi.GetInstance<IAccountOperation>());
            
            _container.Register<LANLADOR.AppShell.DAL.MitetoClient.IRestClient>(()=> appShellDi.GetInstance<LANLADOR.AppShell.DAL.MitetoClient.IRestClient>());
            
            _container.Register<LANLADOR.AppShell.Views.XamarinForms.Services.IProgressDialogService>(()=>appShellDi.GetInstance<LANLADOR.AppShell.Views.XamarinForms.Services.IProgressDialogService>());

            _container.Register<IToastNotificationService>(()=>appShellDi.GetInstance<IToastNotificationService>());
            _container.Register<IThreadHelperService>(()=>appShellDi.GetInstance<IThreadHelperService>());

            // Calls the parameterless overload, which registers the active context service that
            // AtlasIoc forwards to on the next line.
            RegisterAppShellContext();
             appShellDi.Register<IActiveContextService>(() => _container.GetInstance<IActiveContextService>());
             
             appShellDi.Register<LANLADOR.AppShell.Services.Interfaces.IWakeLockService, AndroidWakeLockService>();

             // AppShell's wake lock implementation also answers the IWakeLockService lookup in
             // SimpleIoc.
             _container.Register<IWakeLockService>(() => appShellDi.GetInstance<LANLADOR.AppShell.Services.Interfaces.IWakeLockService>());
        }

        public void RegisterAppShellContext()
        {
            // The service receives a delegate rather than a fixed context, so Application.Context
            // is read each time the delegate is invoked.
            _container.Register<IActiveContextService>(() => new AndroidContextService(() => Application.Context));
        }
        
        /// <summary>
        /// Manually adding settings to settings page.
        /// </summary>
        private void BuildAppShellSettingsPage()
        {
            // Both items below are marked as non-debug settings.
            bool debug = false;
            
            // The titles come from string resources read through _context.
            SettingItem logSettingItem = new SettingItem
            {
                Name = _context.GetString(Resource.String.PropertyTitleLogging),
                PageUrl = PageKey.LoggingSettingsPageUrl,
                DebugSetting = debug
            };

            SettingItem aboutSettingItem = new SettingItem
            {
                Name = _context.GetString(Resource.String.about_title),
                PageUrl = PageKey.AboutPage,
                DebugSetting = debug 
            };
            
            List<SettingItem> settingsList = new List<SettingItem>();
            settingsList.Add(logSettingItem);
            settingsList.Add(aboutSettingItem);

            // Only the logging page is mapped to a page type here. The navigation service must
            // already have been registered by RegisterAppShellServices.
            _container.GetInstance<INavigationService>().Configure(PageKey.LoggingSettingsPageUrl, typeof(LoggingSettingsPage));
            // The settings service holds the two items in the order they were added: logging, then
            // about.
            _container.Register<ISettingsService>(()=>new SettingsService(settingsList));
            _container.Register<SettingsPageViewModel2,SettingsPageViewModel2>();
            // The logging settings view model is created immediately rather than on first request.
            _container.Register<LoggingSettingsViewModel, LoggingSettingsViewModel>(true);
        }
        #endregion
     
    }
}
