/*
 * Installs multi-part packages on a remote device. Each part is downloaded through the REST
 * service and then, unless the package is an app, pushed through a package transport. Finally the
 * package is queued for the device's master installer. Queued packages are started together by one
 * startInstall request when the installer context is idle and no start is under way, and an
 * InstallerIdleMessage retries the start for anything still queued. The interface name chooses
 * between bulk and plain protocol clients for both installer messages and package pushes.
 */
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Services
{
	public class RogueSoftwareInstaller : IInstallerBulk, IInstaller
	{
		/// <summary>
		/// Set only while StartMasterInstaller holds the lock, and read without the lock in
		/// StartInstallerIfReady.
		/// </summary>
		private volatile bool _startingInstaller;
		private readonly IPackageTransportService _packageTransport;
		private readonly IPipeProtocolManager _pipeManager;
		private readonly IApkInstallerService _appInstaller;
		private readonly IInstallerRestService _restService;
		/// <summary>
		/// Packages pushed in the foreground and waiting for the next startInstall. The list is
		/// cleared after each start attempt, whether it succeeds or fails.
		/// </summary>
		private List<InstallerPackage> _pendingInstalls;
		private readonly IInstallerService _installerService;
		private readonly IMessenger _messenger;
		private readonly IInstallerProgressNotifier _notifier;
		private readonly ILogger _logger;
		private object _lock;
		private string TAG = "RogueSoftwareInstaller";

		public RogueSoftwareInstaller(FoundationPipe pipe, IConfigurationService configService, IConverterService convertService, IInstallerService installerService, IApkInstallerService appInstaller, IInstallerRestService restService, IFoundationInterfaceService foundationInterfaceService, IMessenger messenger, string interfaceName, IInstallerProgressNotifier notifier, ILogger logger)
		{
			_appInstaller = appInstaller;
			_restService = restService;
			_installerService = installerService;
			_messenger = messenger;
			_notifier = notifier;
			_logger = logger;
			_pendingInstalls = new List<InstallerPackage>();
			_lock = new object();
			_startingInstaller = false;

			var sendBulk = interfaceName.Equals("IBulkInstaller2");
			_pipeManager = new PipeProtocolManager(pipe, _logger);
			if(sendBulk)
			{
				_pipeManager.Register(new BulkPipeProtocolClient<InstallerMessage, InstallerMessage>(convertService));
				_pipeManager.Register(new BulkPipeProtocolClient<PushMessage, PushMessage>(convertService) { WindowSize = 10 });
			}
			else
			{
				_pipeManager.Register(new PipeProtocolClient<InstallerMessage, InstallerMessage>(convertService));
				_pipeManager.Register(new PipeProtocolClient<PushMessage, PushMessage>(convertService));
			}

			// In Foundation mode the transport comes from the service locator, and the pipe
			// manager built here carries only installer messages.
			if(configService.IsFoundation)
				_packageTransport = ServiceLocator.Current.GetInstance<IPackageTransportService>();
			else
				_packageTransport = new RoguePackageTransport(_pipeManager, logger, _notifier, foundationInterfaceService, convertService, messenger, sendBulk);

			messenger.Register<InstallerIdleMessage>(this, (m) =>
			{
				if (_pendingInstalls.Count > 0)
					StartInstallerIfReady(CancellationToken.None);
			});
		}

		public Task<List<Package>> GetPackages(CancellationToken token)
		{
			return Task.Run(() =>
			{
				//packages should come back with the serial number as a package
				var task = _pipeManager.SendRequest<InstallerMessage, InstallerMessage>(new InstallerMessage { Command = "getVersion" }, token, 5000, null);
				task.Wait();
				// A missing reply yields null rather than an empty list.
				if (task.Result == null)
					return null;
				//Grab any serial numbers and add them as packages
				var serial = task.Result.SerialNumber;
				if (!string.IsNullOrEmpty(serial))
					task.Result.Packages.Add(new Package { Name = "SerialNumber", Version = serial });
				return task.Result.Packages;
			}, token);
		}

		public Task<bool> InstallPackage(InstallerPackage package, CancellationToken token, bool background = false)
		{
			return Task.Run(() =>
			{
				return InstallPackages(package, background, token);
			}, token);
		}

		private bool InstallPackages(InstallerPackage package, bool background, CancellationToken token)
		{
			// Only the first part is checked for null, because it is the part handed to the app
			// installer.
			if (package == null)
				throw new NullReferenceException("Package cannot be null");
			if (package.Packages == null)
				throw new NullReferenceException("Installer packages is null");
			if (package.Packages[0] == null)
				throw new NullReferenceException("App package is null");

			_notifier.Notify(background, package, InstallerStatusType.PENDING_DOWNLOAD);
			// All parts are downloaded before any is pushed, and the first failure stops the whole
			// install.
			foreach (var p in package.Packages)
			{
				if (!DownloadPackage(background, p, token))
				{
					_logger.Information($"{TAG} : Failed to Download {p.Name}");
					return false;
				}
			}

			// INSTALL APP
			if (package.Type.Equals(PackageType.APP))
			{
				// App packages skip the push. A background call stops at pending install, while a
				// foreground call hands only the first part to the app installer.
				_notifier.Notify(background, package, InstallerStatusType.PENDING_INSTALL);
				if (background)
					return true;

				_appInstaller.Install(package.Packages[0]);
				return true;
			}

			_notifier.Notify(background, package, InstallerStatusType.PENDING_PUSH);
			foreach (var p in package.Packages)
			{
				if (!PushPackage(background, p, token))
				{
					_logger.Information($"{TAG} : Failed to Push {p.Name}");
					return false;
				}
			}

			_notifier.Notify(background, package, InstallerStatusType.PENDING_INSTALL);

			// Background installs stop after the push and are not added to the pending queue.
			if (background)
				return true;

			// Queued under the lock because StartMasterInstaller iterates over and clears the same
			// list.
			lock (_lock)
				_pendingInstalls.Add(package);
			StartInstallerIfReady(token);

			return true;
		}

		private bool DownloadPackage(bool background, Package package, CancellationToken token)
		{
			var task = _restService.DownloadPackage(background, package, token);
			task.Wait();
			return task.Result;
		}

		private bool PushPackage(bool background, Package package, CancellationToken token)
		{
			var task = _packageTransport.PushPackage(package, background, token);
			task.Wait();
			return task.Result;
		}

		private Task<bool> StartInstallerIfReady(CancellationToken token)
		{
			return Task.Run(() =>
			{
				// These checks run without the lock, so StartMasterInstaller checks the flag again
				// under it.
				if (_pendingInstalls.Count > 0 && _installerService.GetContext().State == InstallerState.IDLE && !_startingInstaller)
				{
					StartMasterInstaller(token);
				}
				return true;
			}, token);
		}

		private void StartMasterInstaller(CancellationToken token)
		{
			lock (_lock)
			{
				// The flag is set while a start is under way and cleared when it ends, so a later
				// start runs once the installer is idle again.
				if (_startingInstaller)
					return;
				_startingInstaller = true;

				// Every queued package is told it is installing before the single startInstall
				// request covers all of them.
				foreach (var p in _pendingInstalls)
				{
					_notifier.Notify(false, p, InstallerStatusType.INSTALLING);
				}

				Task<InstallerMessage> task = null;
				task = _pipeManager.SendRequest<InstallerMessage, InstallerMessage>(new InstallerMessage { Command = "startInstall" }, token, 5000, null);
				task.Wait();

				string error = null;
				// A null reply is treated as a timeout. Either kind of failure marks every queued
				// package as errored and empties the queue.
				if (task.Result == null)
					error = "System.TimeoutException";
				else if (task.Result.Error != null)
					error = task.Result.Error.Message;
				if (error != null)
				{
					_logger.Error(error);
					foreach (var p in _pendingInstalls)
					{
						_notifier.Notify(false, p, InstallerStatusType.ERROR, 0, new Exception($"Error starting the installer : {error}"));
					}
					_pendingInstalls.Clear();
					_startingInstaller = false;
					return;
				}

				// On success the shared context leaves the idle state, which keeps
				// StartInstallerIfReady from starting again until the context returns to idle.
				_installerService.GetContext().State = InstallerState.ROGUE_INSTALL;
				_startingInstaller = false;
				_pendingInstalls.Clear();
			}
		}
	}
}
