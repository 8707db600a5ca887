/*
 * Builds the Android app's service graph in an inversion-of-control container by registering
 * platform services, converters and, unless ApplicationConstants.DisableRogue is set, the
 * Foundation link and the services that depend on it. Run is the single entry point and fixes the
 * order: a logger must exist first, the converter service must be registered before converters are
 * added to it, and notification setup reads the configuration service registered during Foundation
 * setup. Foundation-dependent work (module detection pipe, remote interfaces, connection
 * utilities, connection monitor states) is deferred to the manager's initialization-complete
 * callback, so those registrations only exist after the manager reports success. The activity
 * passed to Run is captured by several factories, and the resolved context service is cached in a
 * field for later steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App; // Must add reference to Mono.Android.dll
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.Android.Services;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.ViewModels.Types;
using LANLADOR.Foundation.Android;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.RoguePlatform.CoreServices.Android;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;
using Firebase;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.DAL.Android;
using Android.Content;

namespace LANLADOR.AppShell.Views.Android
{
    /// <summary>
    /// Holds the container plus the logger and active-context service that later registration steps
    /// reuse after they are first created.
    /// </summary>
    public class AndroidBootstrapper
    {
        /// <summary>
        /// Every registration and lookup in this class goes through this container; the
        /// parameterless constructor points it at AtlasIoc.Default.
        /// </summary>
        private readonly IAtlasIoc _ioc;

        /// <summary>
        /// Set only by RegisterLogger; it is used by the Foundation error callback.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Resolved once in RegisterServices and then passed to dialog services, the sync service,
        /// Bluetooth setup and Firebase initialization, so RegisterServices must run before any of
        /// those.
        /// </summary>
        private IActiveContextService _androidContextService;

        public AndroidBootstrapper() : this(AtlasIoc.Default)
        {
        }

        public AndroidBootstrapper(IAtlasIoc iocEngine)
        {
            _ioc = iocEngine;
        }

        /// <summary>
        /// Calls the steps in dependency order: RegisterConverters resolves IConverterService,
        /// IBase64 and ILogger registered by the earlier steps, and RegisterNotificationService
        /// sits inside the DisableRogue guard because it resolves IConfigurationService, which only
        /// InitalizeFoundation registers.
        /// </summary>
        public void Run(Activity mainActivity)
        {
            CheckForRequiredServices();

            RegisterSqlite();

            RegisterServices(mainActivity);

            RegisterConverters();

            if (!ApplicationConstants.DisableRogue)
            {
                InitalizeFoundation();

                RegisterNotificationService();
            }
        }

        /// <summary>
        /// Guarantees an ILogger before anything else resolves one; if the consuming app registered
        /// its own logger nothing here runs and no default writer is added.
        /// </summary>
        private void CheckForRequiredServices()
        {
            if (!_ioc.IsRegistered<ILogger>())
            {
                // The logger name is this type's full name rather than RegisterLogger's default
                // name.
                var logger = RegisterLogger(GetType().ToString());
                var writer = new ConsoleLogWriter(logger.LoggingAsAppName);
                logger.RegisterWriter(writer);
                logger.Warning($"Consuming app didn't register any loggers. {GetType()}.CheckForRequiredServices registered a default ConsoleLogWriter.");
            }
        }


        /// <summary>
        /// Appends any app-specific entries after the built-in list, so with two extra entries the
        /// view model receives the eight built-ins first followed by those two, ten in total; a
        /// null argument leaves only the built-ins.
        /// </summary>
        public virtual void RegisterThirdPartyComponents(List<ExternalComponent> appSpecificExternalComponents)
        {
            var thirdPartyComponents = new List<ExternalComponent>
            {
                new ExternalComponent
                {
                    ComponentName = "CommonServiceLocator",
                    EULAUrl = "http://commonservicelocator.codeplex.com/license"
                },
                new ExternalComponent
                {
                    ComponentName = "MVVM Light Toolkit",
                    EULAUrl = "http://mvvmlight.codeplex.com/license"
                },
                new ExternalComponent
                {
                    ComponentName = "Newtonsoft.Json",
                    EULAUrl = "https://raw.githubusercontent.com/JamesNK/Newtonsoft.Json/master/LICENSE.md"
                },
                new ExternalComponent
                {
                    ComponentName = "protobuf-net",
                    EULAUrl = "https://raw.githubusercontent.com/mgravell/protobuf-net/master/Licence.txt"
                },
                new ExternalComponent
                {
                    ComponentName = "SQLite.Net-PCL",
                    EULAUrl = "https://raw.githubusercontent.com/oysteinkrog/SQLite.Net-PCL/master/LICENSE.txt"
                },
                new ExternalComponent
                {
                    ComponentName = "SQLite-Net Extensions",
                    EULAUrl = "https://bitbucket.org/twincoders/sqlite-net-extensions"
                },
                new ExternalComponent
                {
                    ComponentName = "Xamarin.Plugins",
                    EULAUrl = "https://github.com/jamesmontemagno/Xamarin.Plugins/blob/master/LICENSE.md"
                },
                new ExternalComponent
                {
                    ComponentName = "ZXing.Net.Mobile",
                    EULAUrl = "https://github.com/Redth/ZXing.Net.Mobile/blob/master/readme.md"
                }
            };

            // This is the same list object, not a copy, so AddRange below extends
            // thirdPartyComponents itself.
            List<ExternalComponent> component_list = thirdPartyComponents;

            if (appSpecificExternalComponents != null)
            {
                component_list.AddRange(appSpecificExternalComponents);
            }

            // The view model is resolved from the container, so this method only works after
            // whatever registers IExternalComponentsListViewModel has run.
            IExternalComponentsListViewModel component_vm = _ioc.GetInstance<IExternalComponentsListViewModel>();

            // Replaces the whole collection instead of adding to an existing one, so calling this
            // again discards earlier entries.
            component_vm.ExternalComponents = new System.Collections.ObjectModel.ObservableCollection<ExternalComponent>(component_list);

        }

        /// <summary>
        /// The lambda captures one instance, so every ISqlite resolution returns the same object.
        /// </summary>
        private void RegisterSqlite()
        {
            Sqlite sqlite = new Sqlite();

            _ioc.Register<ISqlite>(() => sqlite);
        }

        /// <summary>
        /// Besides the logger, registers a shared file service and a log reader built on that same
        /// file service and logger, so reading logs uses the same instances the logger was created
        /// with.
        /// </summary>
        public ILogger RegisterLogger(string appName = "LANLADOR.AppShell")
        {
            var logger = new AppShell.Services.Logger(appName);

            _logger = logger;

            // Each registration captures a local, so every resolution of ILogger, IFileService or
            // ILogReader returns the instance created here.
            _ioc.Register<ILogger>(() => logger);

            FileService fileService = new FileService();

            _ioc.Register<IFileService>(() => fileService);

            FileLogReader logReader = new FileLogReader(fileService, logger);

            _ioc.Register<ILogReader>(() => logReader);

            return _logger;
        }

        /// <summary>
        /// Registers the platform services that need the activity or its context; all of these
        /// happen before the Foundation setup, which relies on several of them.
        /// </summary>
        private void RegisterServices(Activity mainActivity)
        {
            // The context service receives a lambda that returns the captured activity rather than
            // the activity directly.
            _ioc.Register<IActiveContextService>(() => new AndroidContextService(() => mainActivity));

            // Resolved immediately and cached because the following factories and the sync service
            // need a context right away.
            _androidContextService = _ioc.GetInstance<IActiveContextService>();

            _ioc.Register<IDeviceInfoService, AndroidDeviceInfoService>();

            _ioc.DumpRegistrations();

            // Only falls back to the MVVM Light default messenger when the consuming app has not
            // already registered one.
            if (!_ioc.IsRegistered<IMessenger>())
            {
                var xx = GalaSoft.MvvmLight.Messaging.Messenger.Default;

                _ioc.Register<IMessenger>(() => xx);
            }

            // An app-supplied settings object in ApplicationConstants takes precedence; otherwise
            // the cross-platform plugin's current settings are used.
            var appSettings = ApplicationConstants.AppSettings ?? CrossSettings.Current;

            // As with the messenger, a pre-registered ISettings is left untouched.
            if (!_ioc.IsRegistered<ISettings>())
            {
                _ioc.Register<ISettings>(() => appSettings);
            }

            var notification = new ToastNotificationService();

            // Initialized with the activity before registration, so every resolved toast service
            // is already bound to it.
            notification.Init(mainActivity);

            _ioc.Register<IToastNotificationService>(() => notification);

            _ioc.Register<IPlatformDialogService>(() => new PlatformDialogService(_androidContextService));
            _ioc.Register<IPopupDialogService>(() => new PopupDialogService(_androidContextService));

            _ioc.Register<INotificationBuilderService, NotificationBuilderService>();


            // The content authority and account type are read from the string resources of the
            // current context, so the context service must return a usable context at this point.
            var syncService = new AppShellSyncService(_androidContextService.GetCurrentContext().GetString(Resource.String.content_authority),
                                                      _androidContextService.GetCurrentContext().GetString(Resource.String.account_type), true);
            _ioc.Register<ISyncService>(() => syncService);

            _ioc.Register<IEmailService, EmailService>();

            _ioc.Register<IConverterService, ConverterService>();

            _ioc.Register<IModuleDetectService, ModuleDetectService>();

            _ioc.Register<IThreadMarshalService>(() => new ThreadMarshalService(mainActivity));

            _ioc.Register<ILocalizeService<Translations>, LocalizeService<Translations>>();
            _ioc.Register<IErrorDialogService, AndroidErrorDialogService>();

            _ioc.Register<IQRScannerService, AndroidQRCodeScannerService>();
            _ioc.Register<IInstallerRestService, InstallerRestService>();
            _ioc.Register<IApkInstallerService, ApkInstallerService>();
            _ioc.Register<IInstallerService, InstallerService>();
            _ioc.Register<IShellService, AndroidShellService>();
            _ioc.Register<IAppLauncherService, AndroidAppLauncherService>();

            _ioc.Register<IBackgroundInstaller, BackgroundInstaller>();
            _ioc.Register<ISoftwareRepo, AndroidSoftwareRepo>();
            _ioc.Register<IInstallerProgressNotifier, InstallerProgressNotifier>();

            _ioc.Register<IPackageTransportService, FoundationPackageTransport>();

            _ioc.Register<IBase64, AndroidBase64>();

            _ioc.Register<IRemoteIntentLauncher, RemoteIntentLauncher>();

            _ioc.Register<IWakeLockService, AndroidWakeLockService>();
        }

        private void InitalizeFoundation()
        {
            // Registered first because the data link creator, manager and notification setup that
            // follow depend on the configuration service.
            _ioc.Register<IConfigurationService, Foundation.Android.ConfigurationService>();

            // Only registers the Android platform service if the app has not supplied its own.
            if (!_ioc.IsRegistered<IFoundationPlatformService>())
            {
                _ioc.Register<IFoundationPlatformService, AndroidFoundationPlatformService>();
            }

            _ioc.Register<IDataLinkCreator, AndroidDataLinkCreator>();

            // The manager comes from FoundationManager.GetManager and is resolved at once so the
            // interface service and listeners below can use it.
            _ioc.Register<IFoundationManager>(FoundationManager.GetManager);

            IFoundationManager manager = _ioc.GetInstance<IFoundationManager>();

            _ioc.Register<IInterfaceServiceNotification, FoundationInterfaceNotificationService>();

            // The interface service is built around the resolved manager and given the
            // notification service before being registered as a captured instance.
            var interfaceService = new FoundationInterfaceService(manager);

            interfaceService.SetInterfaceServiceNotification(_ioc.GetInstance<IInterfaceServiceNotification>());

            _ioc.Register<IFoundationInterfaceService>(() => interfaceService);

            // Both listeners are attached before Initialize is called so they are in place when
            // the manager reports its result; the four steps inside run in this order because
            // interface registration uses the module protocol converter service registered earlier
            // and the connection monitor resolves connection services registered just before it.
            manager.SetOnInitializedCompleteListener(new OnInitializedListener(() =>
            {
                InitFoundationDependentServices(manager);

                RegisterRogueInterfaces();

                InitConnectionRelatedServices();

                InitRogueConnectionMonitor();
            }));

            // On failure only a log entry is written; none of the deferred registrations happen,
            // so Foundation-dependent services stay unregistered.
            manager.SetOnInitializedErrorListener(new OnErrorCallback((errorMessage, errorCode) =>
            {
                _logger.Error($"IFoundationManager initialization error code={errorCode} message={errorMessage}");
            }));

            // Starts initialization with the data link creator registered above.
            manager.Initialize(_ioc.GetInstance<IDataLinkCreator>());
        }

        /// <summary>
        /// Gives module detection a client pipe created by the manager, which is only possible once
        /// the manager has finished initializing.
        /// </summary>
        private void InitFoundationDependentServices(IFoundationManager manager)
        {
            var moduleDetect = _ioc.GetInstance<IModuleDetectService>();

            moduleDetect.SetPipe(manager.CreateClientPipe("*", 1337));
        }



        private void InitConnectionRelatedServices()
        {
            _ioc.Register<IFoundationPlatformService, AndroidFoundationPlatformService>();

            // The factory returns the adapter's DefaultAdapter each time it is resolved.
            _ioc.Register<BluetoothAdapter>(() => global::Android.Bluetooth.BluetoothAdapter.DefaultAdapter);

            _ioc.Register<AndroidBluetoothDiscoveryUtility, AndroidBluetoothDiscoveryUtility>();
            _ioc.Register<AndroidBluetoothPairingUtility, AndroidBluetoothPairingUtility>();
            _ioc.Register<AndroidBluetoothUnpairUtility, AndroidBluetoothUnpairUtility>();

            // The Bluetooth utility is assembled from the adapter, the cached context and the
            // three helper utilities registered above, resolved when the factory runs.
            _ioc.Register<IBluetoothUtility>(() => new AndroidBluetoothUtility(_ioc.GetInstance<BluetoothAdapter>(),
                                                                               _androidContextService.GetCurrentContext(),
                                                                               _ioc.GetInstance<AndroidBluetoothDiscoveryUtility>(),
                                                                               _ioc.GetInstance<AndroidBluetoothPairingUtility>(),
                                                                               _ioc.GetInstance<AndroidBluetoothUnpairUtility>()));

            _ioc.Register<ITCPUtility, AndroidTCPUtility>();

            _ioc.Register<ILocalSocketUtility, RoguePlatform.CoreServices.Android.AndroidLocalSocketUtility>();

            _ioc.Register<IBluetoothConnectionService, BluetoothConnectionService>();
            _ioc.Register<ITCPConnectionService, TCPConnectionService>();
            _ioc.Register<ILocalConnectionService, LocalConnectionService>();

            // Registered last in this step because automatic connection sits on top of the
            // Bluetooth, TCP and local connection services above.
            _ioc.Register<IAutoConnectService, AutoConnectService>();
        }

        /// <summary>
        /// Builds the connection monitor as a state machine: each state type is registered,
        /// resolved and added to the state factory under its full type name, and the monitor is
        /// created with CheckConnectionState as the state it is given along with the shared context
        /// and messenger.
        /// </summary>
        private void InitRogueConnectionMonitor()
        {
            _ioc.Register<ConnectionMonitorStateContext, ConnectionMonitorStateContext>();

            _ioc.Register<ConnectionMonitorStateFactory, ConnectionMonitorStateFactory>();

            var factory = _ioc.GetInstance<ConnectionMonitorStateFactory>();

            _ioc.Register<IConnectionParameterUtility, ConnectionParameterUtility>();

            _ioc.Register<AttemptConnectState, AttemptConnectState>();
            _ioc.Register<CheckConnectionState, CheckConnectionState>();
            _ioc.Register<CheckStatusChangedState, CheckStatusChangedState>();
            _ioc.Register<CleanSlateState, CleanSlateState>();
            _ioc.Register<ConnectionErrorState, ConnectionErrorState>();
            _ioc.Register<WaitingState, WaitingState>();

            // The key string is the full type name, for example the namespace-qualified name of
            // AttemptConnectState, so lookups in the factory must use that same form.
            factory.RegisterState(_ioc.GetInstance<AttemptConnectState>(), typeof(AttemptConnectState).ToString());
            factory.RegisterState(_ioc.GetInstance<CheckConnectionState>(), typeof(CheckConnectionState).ToString());
            factory.RegisterState(_ioc.GetInstance<CheckStatusChangedState>(), typeof(CheckStatusChangedState).ToString());
            factory.RegisterState(_ioc.GetInstance<CleanSlateState>(), typeof(CleanSlateState).ToString());
            factory.RegisterState(_ioc.GetInstance<ConnectionErrorState>(), typeof(ConnectionErrorState).ToString());
            factory.RegisterState(_ioc.GetInstance<WaitingState>(), typeof(WaitingState).ToString());

            _ioc.Register<IRogueConnectionMonitor>(() => new RogueConnectionMonitor(_ioc.GetInstance<CheckConnectionState>(), _ioc.GetInstance<ConnectionMonitorStateContext>(), _ioc.GetInstance<IMessenger>()));

            // Adds a trigger to the resolved waiting state so it has a condition on which to stop
            // waiting.
            var waitState = _ioc.GetInstance<WaitingState>();

            waitState.AddWaitTrigger(new FoundationAddressTrigger());
        }


        /// <summary>
        /// Chooses the remote notification backend from the configuration service's IsFoundation
        /// flag and then tells the service's context which platform and handler to use.
        /// </summary>
        private void RegisterNotificationService()
        {
            bool isFoundation = _ioc.GetInstance<IConfigurationService>().IsFoundation;

            _ioc.Register<IRemoteNotificationContext, RemoteNotificationContext>();

            if (isFoundation)
            {
                // On a Foundation device the PushyNotificationService backend is used and Firebase
                // is not initialized.
                _ioc.Register<IRemoteNotificationService, PushyNotificationService>();
            }
            else
            {
                _ioc.Register<IRemoteNotificationService, FirebaseNotificationService>();

                // Firebase is initialized with the current context only on the non-Foundation
                // path, where its notification service is the one registered.
                FirebaseApp.InitializeApp(_androidContextService.GetCurrentContext());
            }

            var notificationService = _ioc.GetInstance<IRemoteNotificationService>();

            // The platform and handler are set together from the same flag: Foundation with the
            // Foundation handler, or Android with the system tray handler.
            notificationService.RemoteNotificationContext.CurrentPlatform = isFoundation ? Platform.Foundation : Platform.Android;
            notificationService.RemoteNotificationContext.Handler = isFoundation ? NotificationHandler.Foundation : NotificationHandler.SystemTray;

            _ioc.Register<IRemoteNotificationEventService, RemoteNotificationEventService>();
        }

        /// <summary>
        /// Adds the protocol and JSON converters used for installer, pusher, bulk packet and file
        /// storage messages to the converter service registered in RegisterServices.
        /// </summary>
        private void RegisterConverters()
        {
            var convService = _ioc.GetInstance<IConverterService>();
            convService.RegisterType(new InstallerProtocolConverter(_ioc.GetInstance<ILogger>()));
            convService.RegisterType(new PusherProtocolConverter(_ioc.GetInstance<ILogger>(), _ioc.GetInstance<IBase64>()));
            convService.RegisterType(new BulkPacketConverter());
            convService.RegisterType(new GenericJsonConverter<FileStorageFile>());
            convService.RegisterType(new GenericJsonConverter<FileStorageParams>());

            // Unregistered types fall back to a JSON converter service; setting it requires the
            // resolved service to be a ConverterService, which holds while IConverterService stays
            // registered to that class.
            IConverterService jsonConvService = new JsonConverterService();
            var convServiceAsConverter = (ConverterService)convService;
            convServiceAsConverter.DefaultService = jsonConvService;
        }

        /// <summary>
        /// Maps remote interface names to factories that the interface service calls with an
        /// interface id and a pipe; each factory resolves its dependencies at that moment, not when
        /// it is registered.
        /// </summary>
        private void RegisterRogueInterfaces()
        {
            var interfaceService = _ioc.GetInstance<IFoundationInterfaceService>();

            // Both installer names build the same RogueSoftwareInstaller with identical
            // dependencies, differing only in the interface type and name they are registered
            // under.
            interfaceService.Register<IInstallerBulk>("IBulkInstaller2", (interfaceId, pipe) => new RogueSoftwareInstaller(pipe,
                                                                                                                            _ioc.GetInstance<IConfigurationService>(),
                                                                                                                            _ioc.GetInstance<IConverterService>(),
                                                                                                                            _ioc.GetInstance<IInstallerService>(),
                                                                                                                            _ioc.GetInstance<IApkInstallerService>(),
                                                                                                                            _ioc.GetInstance<IInstallerRestService>(),
                                                                                                                            _ioc.GetInstance<IFoundationInterfaceService>(),
                                                                                                                            _ioc.GetInstance<IMessenger>(),
                                                                                                                            interfaceId,
                                                                                                                            _ioc.GetInstance<IInstallerProgressNotifier>(),
                                                                                                                            _ioc.GetInstance<ILogger>()));

            interfaceService.Register<IInstaller>("IInstaller", (interfaceId, pipe) => new RogueSoftwareInstaller(pipe,
                                                                                                                    _ioc.GetInstance<IConfigurationService>(),
                                                                                                                    _ioc.GetInstance<IConverterService>(),
                                                                                                                    _ioc.GetInstance<IInstallerService>(),
                                                                                                                    _ioc.GetInstance<IApkInstallerService>(),
                                                                                                                    _ioc.GetInstance<IInstallerRestService>(),
                                                                                                                    _ioc.GetInstance<IFoundationInterfaceService>(),
                                                                                                                    _ioc.GetInstance<IMessenger>(),
                                                                                                                    interfaceId,
                                                                                                                    _ioc.GetInstance<IInstallerProgressNotifier>(),
                                                                                                                    _ioc.GetInstance<ILogger>()));

            // Both repository names build a RemoteRepo that only needs the pipe.
            interfaceService.Register<IRemoteRepo>("IRemoteRepo", (interfaceId, pipe) => new RemoteRepo(pipe));


            interfaceService.Register<IRemoteRepoBulk>("IBulkRemoteRepo", (interfaceId, pipe) => new RemoteRepo(pipe));

            var convService = _ioc.GetInstance<IConverterService>();

            var convServiceAsConverter = (ConverterService)convService;

            // The module protocol converter is added here, after Foundation initialization, rather
            // than in RegisterConverters.
            convServiceAsConverter.RegisterType(new ModuleProtocolConverter());
        }
    }
}
