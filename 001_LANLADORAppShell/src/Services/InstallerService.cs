/*
 * Finds device software updates and tracks their installation. After Start, and once an installer
 * interface appears, it reads the device's package list and the cloud list, filters them, and
 * publishes InstallerPackages through the shared InstallerContext. The usual path is Start,
 * OnInterfaceDetected, OnInterfaceCreated, GetPackages and GetUpdateRequiredPackages, which ends
 * in IDLE. Messenger events mostly run on background tasks, so three lock objects keep installer
 * calls, progress handling and package-list rebuilds from interleaving. When a module is inserted
 * or removed, module-update packages are added or cancelled using the list cached by the last full
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.DAL.Exceptions;
using System.Net.Http;
using LANLADOR.AppShell.Kernel.AppCore.Resources;

namespace LANLADOR.AppShell.Services
{
	public class InstallerService : IInstallerService
	{
		private static readonly string TAG = "[InstallerService]";

		/// <summary>
		/// Shared state that callers read through GetContext. Scans, progress updates and module
		/// changes all write into it.
		/// </summary>
		private InstallerContext _context;
		private InstallerPackageGenerator _generator;
		private IMessenger _messenger;
		/// <summary>
		/// Module-update packages from the last full scan. They are compared again when a module is
		/// inserted, and used to find what to cancel when one is removed.
		/// </summary>
		private List<Package> _moduleUpdates;

		private IInstaller _installer;

		/// <summary>
		/// Assignment happens under _installerLock, so the installer cannot be swapped while
		/// GetCarrierPackages or InstallPackage holds that lock. Reads are not locked.
		/// </summary>
		private IInstaller Installer
		{
			get { return _installer; }
			set
			{
				if (value != null)
				{
					_logger.Information("New installer interface set", null, "Installer");
				}
				lock (_installerLock) { _installer = value; }
			}
		}

		private readonly IFoundationInterfaceService _interfaceService;
		private readonly IInstallerRestService _restClient;
		
		
		private readonly IToastNotificationService _toastService;
		private readonly INotificationBuilderService _notifcationService;
		private readonly IBackgroundInstaller _backgroundInstaller;

		/// <summary>
		/// Volatile because it is read and written from background tasks started by Start, Refresh
		/// and the messenger handlers.
		/// </summary>
		private volatile bool _running;
		private bool _devEnabled;
		private bool _notificationsEnabled;

		/// <summary>
		/// Counts timeout retries in GetPackages. Start and Refresh reset it, so each scan gets its
		/// own three attempts.
		/// </summary>
		private int _retries;

		/// <summary>
		/// Trimmed, lower-cased, de-duplicated model names built by CreateCompatibleModelsList and
		/// passed to FilterModelOs.
		/// </summary>
		private List<string> _acceptedModels;
		private InstallerPackageFilter _filter;

		private readonly ILogger _logger;

		/// <summary>
		/// _installerLock guards installer calls and assignment. _messageLock serializes progress
		/// handling. _updateLock serializes package fetches, interface setup and module removal.
		/// </summary>
		private object _installerLock;
		private object _messageLock;
		private object _updateLock;

		public InstallerService(IMessenger messenger, IAppLauncherService appLauncher, IConfigurationService config,
			IFoundationInterfaceService interfaceService, IInstallerRestService restClient,
			IToastNotificationService toastService, INotificationBuilderService notificationService,
			IBackgroundInstaller backgroundInstaller, ILogger logger)
		{
			_messenger = messenger;

			_interfaceService = interfaceService;
			_restClient = restClient;
			_toastService = toastService;
			_notifcationService = notificationService;
			_backgroundInstaller = backgroundInstaller;
			_logger = logger;

			_running = false;
			_notificationsEnabled = false;
			_devEnabled = false;

			_context = new InstallerContext(messenger);
			_acceptedModels = new List<string>();
			_filter = new InstallerPackageFilter(appLauncher, config);
			_generator = new InstallerPackageGenerator();

			_context.State = InstallerState.NOT_STARTED;

			PageKey = "InstallerPage";

			_installerLock = new object();
			_messageLock = new object();
			_updateLock = new object();

			// Module events are handed to Task.Run so the sender of the message is not blocked by
			// network fetches or cancellation.
			_messenger.Register<ModuleRemovedMessage>(this,
				obj =>
				{
					Task.Run(() => {
						OnModuleRemoved();
					});
				});

			_messenger.Register<ModuleInsertedMessage>(this, obj =>
			{
				Task.Run(() => 
				{ 
					OnModuleInserted(obj.Model);
				});
			});

			// Both availability and removal go to OnInterfaceDetected, which rechecks which
			// interfaces are actually available and attaches or detaches to match.
			_messenger.Register<InterfaceAvailableMessage>(this, (obj) =>
			{
				if (obj.InterfaceId.Equals("IInstaller") || obj.InterfaceId.Equals("IBulkInstaller2"))
				{
					OnInterfaceDetected();
				}
			});

			_messenger.Register<InterfaceRemovedMessage>(this, (obj) =>
			{
				if (obj.InterfaceId.Equals("IInstaller") || obj.InterfaceId.Equals("IBulkInstaller2"))
				{
					OnInterfaceDetected();
				}
			});

			_messenger.Register<InstallerProgressMessage>(this, (obj) =>
			{
				// Progress messages can arrive from several install tasks. The lock keeps the
				// updates, the sort flag and the idle check from interleaving.
				lock (_messageLock)
				{
					if (obj.Type.Equals(InstallerStatusType.DONE))
					{
						// ForceSort is set before SetProgress marks the parent as installed, so
						// the following NotifyContextChanged reorders the list once. The flag is
						// cleared right after.
						if (!obj.Package.ParentPackage.Installed)
						{
							if (_context != null)
							{
								_context.ForceSort = true;
							}
						}
					}
					else if (obj.Type.Equals(InstallerStatusType.ERROR))
					{
						_logger.Error(obj.Error == null ? "An unknown error has occurred." : obj.Error.Message ?? obj.Error.ToString());
					}

					obj.Package.ParentPackage.SetProgress(obj);
					

					if (_context != null)
					{
						_context.NotifyContextChanged();
					}

					_context.ForceSort = false;

					// During ROGUE_INSTALL the state is left alone: there is no switch to IDLE and
					// no InstallerIdleMessage.
					if (_context.State == InstallerState.ROGUE_INSTALL)
					{
						return;
					}

					// The whole list is checked only once this package has settled. Any package
					// whose progress is still active keeps the state unchanged, and packages with
					// a null InstallProgress are skipped.
					if (IsPackageStatusIdle(obj.Type, obj.Package.ParentPackage.Type))
					{
						//Determine if all packages are complete
						foreach (InstallerPackage package in _context.Packages)
						{
							if (package.InstallProgress != null && !IsPackageStatusIdle(package.InstallProgress.Status, package.Type))
							{
								return;
							}
						}

						_context.State = InstallerState.IDLE;
						_messenger.Send(new InstallerIdleMessage());
					}
				}
			});
		}

		/// <summary>
		/// Decides whether a status counts as finished for idle detection. Example: an APP at
		/// PENDING_INSTALL counts as busy, while an OS package at PENDING_INSTALL counts as idle.
		/// </summary>
		private bool IsPackageStatusIdle(InstallerStatusType status, PackageType type)
		{
			if (status.Equals(InstallerStatusType.DONE) || status.Equals(InstallerStatusType.NONE) || status.Equals(InstallerStatusType.ERROR))
			{
				return true;
			}

			if (status.Equals(InstallerStatusType.PENDING_INSTALL))
			{
				//Developer bundles install immediately
				if (type.Equals(PackageType.BUNDLE) || type.Equals(PackageType.DEVELOPER) || type.Equals(PackageType.OS))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gate for mode switches, refreshes and module checks: the service is running, an
		/// installer is attached, and the state is IDLE or ERROR.
		/// </summary>
		private bool IsServiceIdle
		{
			get { return _running && Installer != null && (_context.State.Equals(InstallerState.IDLE) || _context.State.Equals(InstallerState.ERROR)); }
		}

		public bool NotificationsEnabled
		{
			get { return _notificationsEnabled; }
			set { _notificationsEnabled = value; }
		}

		public bool DeveloperModeEnabled
		{
			get { return _devEnabled; }
			private set { _devEnabled = value; }
		}

		public string PageKey
		{
			get; set;
		}

		/// <summary>
		/// Returns true without refetching when the mode is already on. Otherwise it switches only
		/// when the service is idle, then rescans in the background so packages are rebuilt by the
		/// developer generator.
		/// </summary>
		public bool EnableDeveloperMode()
		{
			if (DeveloperModeEnabled)
			{
				_toastService.Notify("Developer mode already enabled");
				return true;
			}

			if (!IsServiceIdle)
			{
				_toastService.Notify("Installer Service is busy, cannot change mode");
				return false;
			}

			DeveloperModeEnabled = true;
			_toastService.Notify("Installer Developer Mode Enabled");
			Task.Run(()=>
			{
				Refresh();
			});
			return true;
		}

		/// <summary>
		/// Mirror of EnableDeveloperMode; the rescan rebuilds packages with the normal generator.
		/// </summary>
		public bool DisableDeveloperMode()
		{
			if (!DeveloperModeEnabled)
			{
				_toastService.Notify("Developer mode already disabled");
				return true;
			}

			if(!IsServiceIdle)
			{
				_toastService.Notify("Installer Service is busy, cannot change mode");
				return false;
			}

			DeveloperModeEnabled = false;
			_toastService.Notify("Installer Developer Mode Disabled");
			Task.Run(() =>
			{
				Refresh();
			});
			return true;
		}

		public InstallerContext GetContext()
		{
			return _context;
		}

		/// <summary>
		/// Wraps a single type in a list. The null check here throws on the caller's thread.
		/// </summary>
		public void Start(InstallerType type)
		{
			if(type == null)
			{
				throw new NullReferenceException("Must specify at least one type for the installer");
			}

			Start(new List<InstallerType>() { type });
		}

		/// <summary>
		/// All the work runs inside a background task. A second call while running returns quietly,
		/// and the empty-list exception is raised inside that task, not to the caller.
		/// </summary>
		public void Start(List<InstallerType> types)
		{
			Task.Run(() =>
			{
				if (_running)
				{
					return;
				}

				if(types == null || types.Count == 0)
				{
					throw new NullReferenceException("Must specify at least one type for the installer");
				}

				_running = true;
				_retries = 0;

				// Accepted models must exist before any scan filters by them. The state then waits
				// until an installer interface is found.
				CreateCompatibleModelsList(types);

				_context.State = InstallerState.WAITING_FOR_INTERFACE;

				OnInterfaceDetected();
			});
		}
		
		/// <summary>
		/// Detaches the installer and marks the service as not started. The context's package list
		/// is left as it is.
		/// </summary>
		public void Stop()
		{
			_interfaceService.UnRegister<IInstaller>("IInstaller");
			Installer = null;
			_context.State = InstallerState.NOT_STARTED;
			_running = false;
		}

		/// <summary>
		/// Requires Start and an attached installer. package.Packages must hold at least one entry,
		/// because its first item seeds the progress reset. The lock is held only while the install
		/// task is started, not until it finishes.
		/// </summary>
		public Task<bool> InstallPackage(InstallerPackage package, CancellationToken token)
		{
			if (!_running)
			{
				throw new Exception("Installer service is not running");
			}

			if (Installer == null)
			{
				throw new Exception("Installer interface has not been detected");
			}

			lock (_installerLock)
			{
				_context.State = InstallerState.INSTALLING_PACKAGES;
				_messenger.Send(new InstallStartedMessage(package));
				package.SetProgress(new InstallerProgressMessage(InstallerStatusType.NONE, package.Packages[0], 0, null));
				
				try
				{
					// Module updates get their own token source and ignore the caller's token, so
					// OnModuleRemoved can cancel them when the module is pulled.
					if (package.IsModuleUpdate)
					{
						package.Source = new CancellationTokenSource();
						return Installer.InstallPackage(package, package.Source.Token, false);
					}

					return Installer.InstallPackage(package, token, false);
				}
				catch (AggregateException aggregate)
				{
					// Only exceptions thrown while starting the install land here. Cancelled ones
					// clear the token source, and the method returns null instead of a task.
					foreach (var exception in aggregate.InnerExceptions)
					{
						if (exception is TaskCanceledException)
						{
							_logger.Error($"{TAG} Task cancelled for {package.DisplayName ?? package.Name}");
							package.Source = null;
						}
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Refetches only when the service is idle. Resetting _retries gives the timeout retries a
		/// fresh count, and the refresh flag sends the found message without a notification
		/// callback.
		/// </summary>
		public void Refresh()
		{
			Task.Run(() =>
			{
				if (IsServiceIdle)
				{
					_retries = 0;
					GetPackages(true);
				}
			});
		}

		/// <summary>
		/// Runs on a background task. The removal check at the end runs even when the service is
		/// not running.
		/// </summary>
		private void OnInterfaceDetected()
		{
			Task.Run(() =>
			{
				if (_running)
				{
					// The bulk installer is always re-fetched; the plain installer is only taken
					// when none, or a bulk one no longer available, is attached.
					if (_interfaceService.IsAvailable<IInstallerBulk>() ||
						_interfaceService.IsAvailable<IInstaller>())
					{
						//Prefer the bulk installer over the default
						if (_interfaceService.IsAvailable<IInstallerBulk>())
						{
							Task.Run(() =>
							{
								Installer = _interfaceService.GetInstance<IInstallerBulk>();
								OnInterfaceCreated();
							});
						}
						else if (_interfaceService.IsAvailable<IInstaller>())
						{
							if (Installer == null || Installer is IInstallerBulk)
							{
								Task.Run(() =>
								{
									Installer = _interfaceService.GetInstance<IInstaller>();
									OnInterfaceCreated(true);
								});
							}
						}
					}
				}

				if (!_interfaceService.IsAvailable<IInstallerBulk>() && !_interfaceService.IsAvailable<IInstaller>())
				{
					OnInterfaceRemoved();
				}
			});
		}

		/// <summary>
		/// Clears the installer and the package list. A ROGUE_INSTALL state is kept so that mode is
		/// not interrupted.
		/// </summary>
		private void OnInterfaceRemoved()
		{
			Installer = null;
			_context.Packages = new List<InstallerPackage>();
			if (_context.State != InstallerState.ROGUE_INSTALL)
			{
				_context.State = InstallerState.WAITING_FOR_INTERFACE;
			}
		}
		
		/// <summary>
		/// A plain installer waits one second before scanning. A scan starts only when the list is
		/// empty and the state is IDLE, WAITING_FOR_INTERFACE or ROGUE_INSTALL, so an existing list
		/// is not fetched again.
		/// </summary>
		private async void OnInterfaceCreated(bool wait = false)
		{
			if (wait)
			{
				await Task.Delay(1000);
			}

			lock (_updateLock)
			{
				if (_context.Packages == null || _context.Packages.Count == 0)
				{
					if (_context.State.Equals(InstallerState.IDLE) || _context.State.Equals(InstallerState.WAITING_FOR_INTERFACE) || _context.State.Equals(InstallerState.ROGUE_INSTALL))
					{
						// GetPackages takes _updateLock again while this method already holds it.
						// Monitor locks are re-entrant, so the nested lock succeeds.
						GetPackages();

						//Background installer will show notifications
						if (!_backgroundInstaller.IsRunning)
						{
							SendUpdatesAvailableNotfication();
						}
					}
				}
			}
		}
		
		//Get all compatible packages
		private void GetPackages(bool refresh = false)
		{
			// Errors from the blocking waits arrive wrapped, often as AggregateException, which is
			// why the catch walks the inner-exception chain.
			try
			{
				lock (_updateLock)
				{
					GetUpdateRequiredPackages(refresh);
				}
			}
			catch (Exception ex)
			{
				//for exceptions thrown by async httpclient send we need to look in the inner exceptions to see what base lib has been thrown
				Exception lastException = null;
				Exception exception = ex;

				// Walks from the outer exception inward. Connectivity errors stop with a readable
				// message, timeouts retry, and anything else ends at the innermost exception.
				while (exception != null)
				{
					if (exception is NetworkConnectivityFailedException || exception is HttpRequestException)
					{
						// can't connect to web
						lastException = new Exception("Failed to connect to miteTo.\nPlease check your Wi-Fi connection and try again.");
						break;
					}

					// Timeouts retry after one second, up to three times in total as counted by
					// _retries. Starting at 0, the first and second timeouts retry and the third
					// builds the error. Retries call GetPackages without refresh, so a successful
					// retry sends the notification callback.
					if (exception is TimeoutException)
					{
						// web connection with long delay occurred
						if (++_retries >= 3)
						{
							lastException = new Exception("Failed to connect to Rogue.\nPlease check your connection and try again.");
							break;
						}

						Task.Delay(1000).Wait();
						GetPackages();

						return;
					}

					// check the next inner exception, if it is not available, then quit
					if (exception.InnerException == null)
						break;

					exception = exception.InnerException;
				}




				// If nothing matched, exception now holds the innermost exception reached, and
				// that is what gets logged and stored.
				if (lastException == null)
				{
					lastException = exception;
				}

				_logger.Error($"Installer Service Catch All Tripped : {lastException.Message}");
				_context.LastException = lastException;
			}
		}

		/// <summary>
		/// Full scan. The state moves through GETTING_PACKAGES and CHECKING_VERSIONS to IDLE, or
		/// goes to ERROR when the device list could not be read after every attempt. Cloud packages
		/// are fetched once and split two ways: module updates, cached for later insertion, and
		/// device updates filtered by model.
		/// </summary>
		private void GetUpdateRequiredPackages(bool refresh)
		{
			_context.StatusMessage = null;
			_context.State = InstallerState.GETTING_PACKAGES;

			//Get core bundles
			List<Package> carrierPackages = GetCarrierPackages();

			if (carrierPackages == null)
			{
				//Request timed out
				_context.LastException = new Exception("Installer request timed out.");
				_context.State = InstallerState.ERROR;
				return;
			}

			//Get cloud packages
			List<Package> cloudPackages = GetCloudPackages();
			_context.State = InstallerState.CHECKING_VERSIONS;

			//Additional os check
			bool osUpdateCompatible = CheckIfOsUpdateCompatible(carrierPackages);

			//Get module updates
			_moduleUpdates = _filter.FilterModuleUpdates(cloudPackages);
			//Get device updates, filter compatible models, sort bundles/apps
			List<Package> updateRequired = _filter.FilterUpdatable(carrierPackages, cloudPackages);
			List<Package> modelCompatible = _filter.FilterModelOs(updateRequired, _acceptedModels, osUpdateCompatible);

			List<InstallerPackage> installerPackages = GenerateInstallerPackages(modelCompatible, osUpdateCompatible);
			_context.Packages = installerPackages;
			_context.State = InstallerState.IDLE;

			//If there is only one page visible, trigger available notifications there, else in main ctor
			if (refresh) //refreshing, we are already on the page
			{
				_messenger.Send(new InstallerPackagesFoundMessage(_installer, _context.Packages, null));
			}
			else //init, let installer decide if we need to show notifications
			{
				_messenger.Send(new InstallerPackagesFoundMessage(_installer, _context.Packages, SendUpdatesAvailableNotfication));
			}
		}

		/// <summary>
		/// Compares the device list against the cached module updates instead of a fresh cloud
		/// list; the model argument is only logged. The idle check repeats after the fetch, because
		/// a scan or install may have started in the meantime. New results are appended with a
		/// forced sort.
		/// </summary>
		private void GetModuleUpdatePackages(string model)
		{
			_logger.Information($"{TAG} Getting updates for the module. Model = {model}");

			//Get core bundles
			List<Package> carrierPackages = GetCarrierPackages();

			if (carrierPackages == null)
			{
				//Request timed out
				_context.LastException = new Exception("Installer request timed out.");
				_context.State = InstallerState.ERROR;
				return;
			}

			if (!IsServiceIdle)
			{
				//If the service is currently scanning, just return out. The module installations wll be determined from the scan
				return;
			}

			bool osUpdateCompatible = CheckIfOsUpdateCompatible(carrierPackages);
			List<Package> updateRequired = _filter.FilterUpdatable(carrierPackages, _moduleUpdates);
			List<Package> modelCompatible = _filter.FilterModelOs(updateRequired, _acceptedModels, osUpdateCompatible);

			List<InstallerPackage> installerPackages = GenerateInstallerPackages(modelCompatible, osUpdateCompatible);

			if (!IsServiceIdle)
			{
				//Well we got the updates, but the service is busy
				return;
			}

			if (installerPackages.Any())
			{
				_context.StatusMessage = null;
				if (_context.Packages == null)
				{
					_context.Packages = installerPackages;
				}
				else
				{
					_context.Packages.AddRange(installerPackages);
					_context.ForceSort = true;
					_context.NotifyContextChanged();
					_context.ForceSort = false;
				}
			}
			else
			{
				_context.StatusMessage = null;
				_context.NotifyContextChanged();
			}
		}

		/// <summary>
		/// Acts only when the last scan produced module updates and the service is idle. Otherwise
		/// nothing is checked for this insertion.
		/// </summary>
		private void OnModuleInserted(string model)
		{
			//If we are not waiting for an interface, were checking versions or getting packages
			//Check if the module requires updates
			if (_moduleUpdates != null && _moduleUpdates.Count > 0 && IsServiceIdle)
			{
				_context.StatusMessage = "Module detected : Checking for module updates";
				_context.NotifyContextChanged();
				GetModuleUpdatePackages(model);
			}
		}

		/// <summary>
		/// Removes the parent InstallerPackage of each cached module update from the list, and
		/// cancels those that InstallPackage gave a token source. The cached list itself stays, and
		/// the context is re-sorted even when nothing was removed.
		/// </summary>
		private void OnModuleRemoved()
		{
			lock (_updateLock)
			{
				//Cancel any installer packages for listed module
				//Coming in from a background thread, so "active" or not, this should be the only source of cancellation until the source aquisition is more concrete
				if (_moduleUpdates == null || _moduleUpdates.Count == 0)
				{
					return;
				}

				var cancelled = false;

				foreach (Package package in _moduleUpdates)
				{
					InstallerPackage installerPackage = package.ParentPackage;
					if (installerPackage != null && _context.Packages.Contains(installerPackage))
					{
						_context.Packages.Remove(installerPackage);

						if (installerPackage.Source != null)
						{
							cancelled = true;
							installerPackage.Source.Cancel();
							installerPackage.Source = null;
						}
					}
				}

				if (cancelled)
				{
					_toastService.Notify("Module removed : Update cancelled");
				}

				_context.ForceSort = true;
				_context.NotifyContextChanged();
				_context.ForceSort = false;
			}
		}

		/// <summary>
		/// Asks the installer up to five times, 250 ms apart, and treats a null result as a failed
		/// attempt. After the fifth it returns null, which callers report as a timeout. It holds
		/// _installerLock throughout, so installs and installer swaps wait. Exceptions from Wait
		/// propagate to GetPackages.
		/// </summary>
		private List<Package> GetCarrierPackages()
		{
			lock (_installerLock)
			{
				for (var i = 0; i < 5; i++)
				{
					var task = Installer.GetPackages(CancellationToken.None);
					task.Wait();

					if (task.Result != null)
					{
						return task.Result;
					}

					_logger.Debug($"Failed to get carrier information, trying again... Attempt {i + 1}");

					var waiter = Task.Run(async () => { await Task.Delay(250); });
					waiter.Wait();
				}

				return null;
			}
		}

		/// <summary>
		/// Blocks on the REST client. Its exceptions arrive wrapped and are unwrapped in
		/// GetPackages.
		/// </summary>
		private List<Package> GetCloudPackages()
		{
			var task = _restClient.GetPackages(CancellationToken.None);
			task.Wait();

			return task.Result;
		}

		/// <summary>
		/// Compares the launcher package against 4.3. A launcher at 4.2.1 makes 4.3 newer, so this
		/// returns false, while 4.3 or later returns true. No launcher also gives false. IsNewer
		/// pads the launcher's Version string in place, and an unparsable version makes IsNewer
		/// false, so the check passes.
		/// </summary>
		private bool CheckIfOsUpdateCompatible(List<Package> carrierPackages)
		{
			Package packageToken = carrierPackages.Find(x => x.Name.Contains("com.elbetor.foundation.launcher"));
			if (packageToken == null)
			{
				return false;
			}

			Package compatibleVersion = new Package { Version = "4.3" };
			if (compatibleVersion.IsNewer(packageToken))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Example: types listing " ModelA" and "modela" yield a single entry, "modela".
		/// </summary>
		private void CreateCompatibleModelsList(List<InstallerType> types)
		{
			_acceptedModels = new List<string>();
			foreach (InstallerType type in types)
			{
				foreach (string model in type.Models)
				{
					if (!_acceptedModels.Contains(model.Trim().ToLower()))
					{
						_acceptedModels.Add(model.Trim().ToLower());
					}
				}
			}
		}

		/// <summary>
		/// Developer mode is read at generation time, so a mode change takes effect on the next
		/// scan.
		/// </summary>
		private List<InstallerPackage> GenerateInstallerPackages(List<Package> packages, bool osUpdateCompatible)
		{
			if (DeveloperModeEnabled)
			{
				return _generator.GenerateDeveloperPakcages(packages, osUpdateCompatible);
			}
			return _generator.GenerateInstallerPackages(packages, osUpdateCompatible);
		}

		/// <summary>
		/// Counts every non-APP package plus apps marked New. For example, one OS package and three
		/// apps, one of them new, give 2. Nothing is sent when notifications are off or the count
		/// is zero.
		/// </summary>
		private void SendUpdatesAvailableNotfication()
		{
			if (!NotificationsEnabled)
			{
				return;
			}

			if (_context.Packages == null || _context.Packages.Count == 0)
			{
				return;
			}

			var count = 0;
			foreach (var package in _context.Packages)
			{
				//Only count apps which were not already installed on the device
				if (package.Type != PackageType.APP || package.New)
				{
					count++;
				}
			}

			if (count == 0)
			{
				return;
			}

			_notifcationService.SendNotification(Translations.Installer_Notification_Title, Translations.Installer_Notification_Content, count, PageKey ?? "InstallerPage");
		}

		/// <summary>
		/// Publishes through the messenger, so the constructor's progress handler receives it like
		/// any other progress report.
		/// </summary>
		private void NotifyProgress(InstallerStatusType type, Package package, int progress, Exception error = null)
		{
			_messenger.Send(new InstallerProgressMessage(type, package, progress, error));
		}
	}
}
