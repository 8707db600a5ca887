/*
 * Finds the device's installer interface, reads the installed package versions from it, compares
 * them with the versions published by the cloud client and reports the filtered list of updates
 * through the registered listeners. The cloud list is expanded for wildcard entries, de-duplicated
 * and stripped of versions already in the repository. It is then matched against installed
 * packages, filtered by model and OS rules, and reshaped so each model carries at most one OS
 * update, renamed with an "-os" suffix. UpdateItem queues each package as download, push and
 * ready-to-install steps, and checkAndExecuteTask runs them one at a time, guarded by
 * _taskExecuting under _locker. Download and push run on background tasks and hand control back to
 * the queue through DownloadComplete, PushComplete or ReleaseTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using Gemini.Installer;
using Gemini.Olts;
using Java.Net;
using Gemini.Shared;
using Gemini.Client;
using Gemini.Repository;

#pragma warning disable 0219, 0414

namespace Gemini.Services
{
    // Some rules have been hardcoded for our customers. We do not have another way of updating
    // field units without this.
    public class InstallerService
    {
        /// <summary>
        /// Matched with Contains, so any package name that holds this text counts as an OS package,
        /// whatever comes before it.
        /// </summary>
        private const string OS_UPDATE_PACKAGE = "foundation.os";
        private const string GEMINI_WILD_CARD = "gemini";
        /// <summary>
        /// Also matched with Contains, against installed package names, to find the installed
        /// launcher version.
        /// </summary>
        private const string LAUNCHER_UPDATE_PACKAGE = "com.elbetor.foundation.launcher";
        private const string INSTALLER_SERVICE_NAME = "IInstaller";
        private const string OS_TAG = "os";
        /// <summary>
        /// A launcher version below this value blocks every OS update; each OS update must also be
        /// at least REQUIRED_OS_VERSION_FOR_UPDATE.
        /// </summary>
        private const double REQUIRED_LAUNCHER_OS_VERSION = 4.3;
        private const double REQUIRED_OS_VERSION_FOR_UPDATE = 73;

        /// <summary>
        /// When true, hardware discovery is skipped and the interface lookup runs at once; the flag
        /// is also passed on to the factory lookups.
        /// </summary>
        private bool _useEmulator;
        private OnRequestingCarrierSoftwareListener _requestingSoftwareListener;
        private OnCheckingForSoftwareUpdatesListener _checkingForSoftwareUpdatesListener;
        private OnSoftwareRequiresUpdateListener _softwareRequiresUpdatesListener;
        private OnSoftwareReadyToInstallListener _softwareReadyToInstallListener;
        private InstallScheduler _scheduler;
        private IInstaller _installer;
        /// <summary>
        /// Set while a queued download or push is running; read and written under _locker so that
        /// only one queue item runs at a time.
        /// </summary>
        private bool _taskExecuting;
        private IGalaxyClient _galaxyClient;
        private SoftwareVersionRepository _softwareRepository;
        private GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        /// <summary>
        /// Target models for a cloud entry whose model is the wildcard; each is lowercased when the
        /// entry is expanded.
        /// </summary>
        private string[] ALL_GEMINI_MODELS = new[] { "DCQ", "DCQ1", "DSM", "DSM1", "DMM", "DMM1", "TCD1", "TCT1", "TCT2", "TCQ1", "SMM1" };

        /// <summary>
        /// Splits a cloud package id at its first dot into model and package: for pkg
        /// "dsm.foundation.os" the model is "dsm", and removing "dsm." leaves "foundation.os".
        /// Replace removes every occurrence of the model plus a dot, not only the leading one.
        /// </summary>
        private Func<JsonSoftwareVersion, SoftwareVersion> TransformJsonToSoftwareVersion = (JsonSoftwareVersion json) =>
        {
            string model = json.pkg.Split('.')[0];
            string package = json.pkg.Replace(string.Format("{0}.", model), string.Empty);
            return new SoftwareVersion(model, package, json.version, json.url);
        };

        /// <summary>
        /// The scheduler is created here and never reassigned, which is the invariant that
        /// UpdateItem checks.
        /// </summary>
        public InstallerService(IGalaxyClient client, SoftwareVersionRepository repository, GalaSoft.MvvmLight.Messaging.IMessenger messenger, bool useEmulator = false)
        {
            _galaxyClient = client;
            _softwareRepository = repository;
            _messenger = messenger;
            _scheduler = new InstallScheduler();
            _taskExecuting = false;
            _useEmulator = useEmulator;
        }

        /// <summary>
        /// On real hardware, detection is driven by the factory's notification callback for the
        /// installer interface, and discovery is requested only when that interface is not yet
        /// available. In emulator mode the lookup starts straight away.
        /// </summary>
        public void Start()
        {
            Logger.GetLogger().SetOutput(Console.Error);
            _requestingSoftwareListener?.Invoke();
            if (!_useEmulator)
            {
                GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(INSTALLER_SERVICE_NAME, (string id, string address, int port, bool created) => { OnInterfaceDetected(); });
                if (!GeminiHardwareFactory.GetFactory().InterfaceAvailable(INSTALLER_SERVICE_NAME, true))
                {
                    GeminiHardwareFactory.GetFactory().RequestDiscoveryUpdate();
                }
            }
            else
            {
                OnInterfaceDetected();
            }
        }

        /// <summary>
        /// _installer is assigned only in OnInterfaceCreated, so this call depends on the interface
        /// having been found first.
        /// </summary>
        public void CompleteInstall(OnStartInstallCompleteListener listener)
        {
            _installer.StartInstall(listener);
        }

        public void Stop()
        {
            if (!_useEmulator)
            {
                GeminiHardwareFactory.GetFactory().RemoveAllInterfaceNotifications(INSTALLER_SERVICE_NAME);
            }
            else
            {
                OnInterfaceDetected();
            }
        }

        /// <summary>
        /// Each setter keeps a single listener and replaces any earlier one; every call site checks
        /// for null, so passing null turns that notification off.
        /// </summary>
        public void SetOnReadyToInstallListener(OnSoftwareReadyToInstallListener listener)
        {
            _softwareReadyToInstallListener = listener;
        }

        public void SetOnRequestingCarrierSoftwareListener(OnRequestingCarrierSoftwareListener listener)
        {
            _requestingSoftwareListener = listener;
        }

        public void SetOnCheckingForSoftwareUpdatesListener(OnCheckingForSoftwareUpdatesListener listener)
        {
            _checkingForSoftwareUpdatesListener = listener;
        }

        public void SetOnSoftwareRequiresUpdateListener(OnSoftwareRequiresUpdateListener listener)
        {
            _softwareRequiresUpdatesListener = listener;
        }

        private void OnInterfaceDetected()
        {
            // Only the first device id reported for the interface is used; lookup failures are
            // logged through OnException.
            GeminiHardwareFactory.GetFactory().FindDeviceIdByInterfaceId(INSTALLER_SERVICE_NAME, (IList<string> ids) =>
            {
                IInstaller install = (IInstaller) GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(ids[0], _useEmulator);
                OnInterfaceCreated(install);
            }, OnException, 0, _useEmulator);
        }

        private void OnInterfaceCreated(IInstaller installer)
        {
            _requestingSoftwareListener?.Invoke();
            // Stored before GetVersion so that the push steps and CompleteInstall later reach the
            // same installer.
            _installer = installer;
            _installer.SetEncoder(new AndroidBase64());
            // The installed package list feeds CheckForUpdate; if an error comes back, it is
            // logged and no update check runs.
            _installer.GetVersion(delegate (List<FoundationPackageInfo> packages, Exception exception)
            {
                if (exception != null)
                {
                    OnException(exception);
                    return;
                }
                CheckForUpdate(packages);
            });
        }

        /// <summary>
        /// Validates the arguments, tells the ready listener that installation is not ready and
        /// reports PendingDownload at 0 percent. It then queues the package's three steps in
        /// download, push, ready order and kicks the queue. The same listener receives the status
        /// of every step.
        /// </summary>
        public void UpdateItem(FoundationPackageInfo package, OnStatusUpdateListener listener)
        {
            if (package == null)
            {
                throw new NullReferenceException("info");
            }

            if (listener == null)
            {
                throw new NullReferenceException(nameof(listener));
            }

            if (_scheduler == null)
            {
                throw new InvalidOperationException("Invariant has been brokent. Scheduler should never be null.");
            }

            ScheduledItem downloadItem = new ScheduledItem { Package = package, Listener = listener, Type = ScheduledType.DownloadItem };
            ScheduledItem pushItem = new ScheduledItem { Package = package, Listener = listener, Type = ScheduledType.PushItem };
            ScheduledItem readyToInstall = new ScheduledItem { Package = package, Listener = listener, Type = ScheduledType.ReadToInstall };

            // Reporting false first withdraws any ready state left by an earlier package while the
            // new steps are pending.
            if (_softwareReadyToInstallListener != null)
            {
                _softwareReadyToInstallListener.Invoke(false);
            }
            listener.Invoke(InstallerStatusType.PendingDownload, package, 0, null);

            _scheduler.Add(downloadItem);
            _scheduler.Add(pushItem);
            _scheduler.Add(readyToInstall);

            checkAndExecuteTask();
        }

        private object _locker = new object();

        /// <summary>
        /// Claims the single execution slot and pops the next item inside the lock, then dispatches
        /// it outside the lock. It returns at once if a task is already running or the queue is
        /// empty; in the empty case it clears the flag so that a later call can start again.
        /// </summary>
        public void checkAndExecuteTask()
        {
            ScheduledItem item;

            lock (_locker)
            {
                if (_taskExecuting)
                {
                    return;
                }

                _taskExecuting = true;
                item = _scheduler.Pop();
                if (item == null)
                {
                    _taskExecuting = false;
                    return;
                }
            }

            // Download and push start background tasks and return with the flag still set; their
            // completion or failure paths clear it and call back here.
            switch (item.Type)
            {
                case ScheduledType.DownloadItem:
                    GetPackageUpdate(item.Package, (OnStatusUpdateListener)item.Listener);
                    break;

                case ScheduledType.PushItem:
                    PushItem(item.Package, (OnStatusUpdateListener)item.Listener);
                    break;

                // This step is synchronous: it reports ready, frees the slot itself and recurses
                // to run whatever was queued next.
                case ScheduledType.ReadToInstall:
                    _taskExecuting = true;
                    if (_softwareReadyToInstallListener != null)
                    {
                        _softwareReadyToInstallListener.Invoke(true);
                    }
                    _taskExecuting = false;
                    checkAndExecuteTask();
                    break;
            }
        }

        /// <summary>
        /// Runs the download on the thread pool, so the caller of checkAndExecuteTask is not
        /// blocked by network I/O.
        /// </summary>
        public void GetPackageUpdate(FoundationPackageInfo info, OnStatusUpdateListener listener)
        {
            Task.Run(() =>
            {
                AsyncDownloadItem(info, listener);
            });
        }

        /// <summary>
        /// Like GetPackageUpdate, starts the push on the thread pool and returns at once.
        /// </summary>
        public void PushItem(FoundationPackageInfo info, OnStatusUpdateListener listener)
        {
            Task.Run(() =>
            {
                AsyncPushItem(info, listener);
            });
        }

        /// <summary>
        /// Downloads the package from the URL of the SoftwareVersion held in CloudTag, reports
        /// progress as a percentage of the content length and stores the bytes in info.Data. Any
        /// failure, including a non-OK status, is reported as a Downlaoding status with the
        /// exception. ReleaseTask then frees the queue so that the next step still runs.
        /// </summary>
        private void AsyncDownloadItem(FoundationPackageInfo info, OnStatusUpdateListener listener)
        {
            try
            {
                // CloudTag must hold a SoftwareVersion, as set by
                // SoftwareVersionToFoundationPackage or SoftwareVersionIsNewer; any other value
                // throws here and lands in the catch.
                SoftwareVersion version = (SoftwareVersion)info.CloudTag;
                URL url = new URL(version.Url);
                HttpURLConnection connection = (HttpURLConnection)url.OpenConnection();
                connection.Connect();
                if (connection.ResponseCode != HttpStatus.Ok)
                {
                    listener.Invoke(InstallerStatusType.Downlaoding, info, 0, new InvalidFoundationStateException(string.Format("Could not download: {0} code: {1}", version.Url, connection.ResponseCode)));
                    ReleaseTask();
                    return;
                }
                int length = connection.ContentLength;

                // Extra buffer since contents are compressed.
                byte[] buffer = new byte[length * 2];
                int read = 0;
                // For a content length of 9900 the chunk is 100 bytes, so each full read moves
                // progress by about one percent.
                int chunkSize = length / 99; // Roughly one percent per read.
                int cursor = 0;
                byte[] chunk = new byte[chunkSize];
                while ((read = connection.InputStream.Read(chunk, 0, chunkSize)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        buffer[cursor + i] = chunk[i];
                    }
                    cursor += read;
                    // Progress is bytes read over the declared length: 4950 of 9900 bytes reports
                    // 50.
                    listener(InstallerStatusType.Downlaoding, info, (int)((float)cursor / (float)length * 100), null);
                }

                connection.InputStream.Close();
                // Copies only the bytes actually read, so Data is sized by cursor and not by the
                // larger buffer.
                info.Data = new byte[cursor];
                for (int i = 0; i < cursor; i++)
                {
                    info.Data[i] = buffer[i];
                }
                // DownloadComplete reports PendingPush and releases the slot so that the queued
                // push step can start.
                DownloadComplete(info, listener);
            }
            catch (Exception e)
            {
                listener(InstallerStatusType.Downlaoding, info, 0, e);
                ReleaseTask();
            }
        }

        /// <summary>
        /// Sends info.Data to the device through a SyncGeminiInstaller wrapper around _installer.
        /// The offset returned by StartPackageTransfer and by each ContinuePackageTransfer call
        /// says where the next chunk starts, so the device decides where sending resumes. The loop
        /// ends once that offset reaches the data length.
        /// </summary>
        private async void AsyncPushItem(FoundationPackageInfo info, OnStatusUpdateListener listener)
        {
            byte[] buffer = info.Data;
            // A failed download leaves no data; its push item still runs once the queue is released.
            if (buffer == null)
            {
                listener.Invoke(InstallerStatusType.Pushing, info, 0, new InvalidFoundationStateException("Package was not downloaded."));
                ReleaseTask();
                return;
            }
            SyncGeminiInstaller installer = new SyncGeminiInstaller(_installer);
            Task<int> result;
            int nextByte;
            try
            {
                result = installer.StartPackageTransfer(info);
                nextByte = result.Result;
                await result;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("Failed StartPackageTransfer: {0}", e);
                listener.Invoke(InstallerStatusType.Pushing, info, 0, e);
                ReleaseTask();
                return;
            }

            if (result == null)
            {
                listener.Invoke(InstallerStatusType.Pushing, info, 0, new InvalidFoundationStateException("Could not start package transfer."));
                return;
            }
            // A zero-percent report with no error marks the start of the transfer, before any
            // chunk is sent.
            listener.Invoke(InstallerStatusType.Pushing, info, 0, null);

            ByteArrayDecomposer decomposer = new ByteArrayDecomposer(buffer);
            while (nextByte < buffer.Length)
            {
                // Up to 7000 bytes are taken by the decomposer, starting at the offset the device
                // last returned.
                byte[] chunk = decomposer.Get(nextByte, 7000);
                Logger.GetLogger().Log("Sending: {0} bytes", chunk.Length);
                int percent;
                try
                {
                    result = installer.ContinuePackageTransfer(info, chunk);
                    nextByte = result.Result;
                    await result;
                    // For 70000 bytes of data, an offset of 7000 after the first chunk gives 10
                    // percent.
                    percent = (int)((float)nextByte / (float)buffer.Length * 100d);
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Log("Failed StartPackageTransfer: {0}", e);
                    listener.Invoke(InstallerStatusType.Pushing, info, 0, e);
                    ReleaseTask();
                    return;
                }
                listener.Invoke(InstallerStatusType.Pushing, info, percent, null);
            }
            PushComplete(info, listener);
        }

        /// <summary>
        /// Clears the execution flag under the lock and restarts the queue, so the push item queued
        /// by UpdateItem runs next.
        /// </summary>
        private void DownloadComplete(FoundationPackageInfo package, OnStatusUpdateListener listener)
        {
            listener.Invoke(InstallerStatusType.PendingPush, package, 0, null);
            lock (_locker)
            {
                _taskExecuting = false;
            }
            checkAndExecuteTask();
        }

        /// <summary>
        /// Same hand-off as DownloadComplete, but reports PendingInstall so that the queued
        /// ready-to-install step follows.
        /// </summary>
        private void PushComplete(FoundationPackageInfo package, OnStatusUpdateListener listener)
        {
            listener.Invoke(InstallerStatusType.PendingInstall, package, 0, null);
            lock (_locker)
            {
                _taskExecuting = false;
            }
            checkAndExecuteTask();

        }

        /// <summary>
        /// Shared failure exit: frees the slot without a completion status so that later queue
        /// items still run.
        /// </summary>
        private void ReleaseTask()
        {
            lock (_locker)
            {
                _taskExecuting = false;
            }
            checkAndExecuteTask();
        }

        /// <summary>
        /// Asks the cloud for versions, compares them with the installed packages and reports the
        /// result to the update listener. A cloud failure sends SoftwareUpdateFailedMessage through
        /// the messenger and rethrows, so the listener is not called in that case.
        /// </summary>
        private void CheckForUpdate(List<FoundationPackageInfo> packages)
        {
            _checkingForSoftwareUpdatesListener?.Invoke();
            List<SoftwareVersion> versions = null;

			try
			{
				versions = CheckCloud();
			}
			catch (Exception exc)
			{
				_messenger.Send<SoftwareUpdateFailedMessage>(new SoftwareUpdateFailedMessage());
				throw exc;
			}

            List<FoundationPackageInfo> infos = CheckForNewVersions(versions, packages);
            _softwareRequiresUpdatesListener?.Invoke(infos);
        }

        /// <summary>
        /// Uses the dictionary as a set of installed model names; duplicates are skipped and keys
        /// are compared case-sensitively.
        /// </summary>
        private static Dictionary<string, string> GetModelsFromPackages(List<FoundationPackageInfo> packages)
        {
            Dictionary<string, string> models = new Dictionary<string, string>();
            foreach (FoundationPackageInfo info in packages)
            {
                if (!models.ContainsKey(info.Model))
                {
                    models.Add(info.Model, info.Model);
                }
            }
            return models;
        }

        /// <summary>
        /// Takes the part of Id before the first colon, trimmed and lowercased, so "Console:dsm"
        /// gives "console". A null Id makes Split throw, and the method then returns null.
        /// </summary>
        private static string GetPackageName(SoftwareVersion version)
        {
            string result;
            try
            {
                // Id is {package}:{model}
                result = version.Id.Split(':')[0];
            }
            catch (Exception)
            {
                return null;
            }
            return result.Trim().ToLower();
        }

        /// <summary>
        /// Finds the installed package with the same package name and model. Installed values are
        /// trimmed and lowercased, while the version's model is compared as it stands. Returns null
        /// when either key is missing or nothing matches.
        /// </summary>
        private static FoundationPackageInfo GetPackageForSoftwareVersion(SoftwareVersion version, List<FoundationPackageInfo> packages)
        {
            string package = GetPackageName(version);
            if (package == null)
            {
                return null;
            }

            string model = version.Model;
            if (model == null)
            {
                return null;
            }

            return packages.Find(x => x.Package.Trim().ToLower() == package && x.Model.Trim().ToLower() == model);
        }

        /// <summary>
        /// Compares versions as invariant-culture doubles; if either string fails to parse, the
        /// version is not treated as newer. For cloud "2.5" over installed "2.4" it returns true
        /// and also stores the cloud version in the installed package's CloudTag.
        /// </summary>
        private static bool SoftwareVersionIsNewer(SoftwareVersion version, FoundationPackageInfo package)
        {
            double newVersion;
            double currentVersion;
            if (double.TryParse(version.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out newVersion) &&
                double.TryParse(package.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out currentVersion))
            {
                if (newVersion > currentVersion)
                {
                    // Inject cloud data for this package
                    package.CloudTag = version;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Builds the entry that can be queued; CloudTag carries the SoftwareVersion whose URL
        /// AsyncDownloadItem later reads.
        /// </summary>
        private static FoundationPackageInfo SoftwareVersionToFoundationPackage(SoftwareVersion version)
        {
            return new FoundationPackageInfo
            {
                Model = version.Model,
                Package = GetPackageName(version),
                Version = version.Version,
                CloudTag = version
            };
        }

        // Hardcoded rule: Don't update OS on installed launcher 4.2 or below.
        private static List<FoundationPackageInfo> FilterOnHardcodedOsUpdateRules(List<FoundationPackageInfo> updates, List<FoundationPackageInfo> installedPackages)
        {
            // Special case; update OS only if launcher >= 4.3
            bool shallFilter = false;
            // Removes OS updates from the list in place. All of them are removed when the
            // installed launcher is missing, unparsable or below 4.3. Each one is also removed
            // when its own version is unparsable or below 73, so launcher 4.3 with OS update 80
            // keeps the update.
            List<FoundationPackageInfo> osPackages = updates.FindAll(x => x.Package.Contains(OS_UPDATE_PACKAGE));

            double installedLauncherVersion;
            if (!double.TryParse(installedPackages.Find(x => x.Package.Contains(LAUNCHER_UPDATE_PACKAGE))?.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out installedLauncherVersion))
            {
                shallFilter = true;
            }
            else
            {
                shallFilter |= (installedLauncherVersion < REQUIRED_LAUNCHER_OS_VERSION);
            }

            // Iterates the separate osPackages list, so removing entries from updates inside the
            // loop does not disturb the enumeration.
            foreach (FoundationPackageInfo osPackage in osPackages)
            {
                bool filterPackage = shallFilter;
                double osUpdateVersion;
                if (!double.TryParse(osPackage.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out osUpdateVersion))
                {
                    filterPackage = true;
                }
                else
                {
                    filterPackage |= (osUpdateVersion < REQUIRED_OS_VERSION_FOR_UPDATE);
                }

                if (filterPackage)
                {
                    updates.Remove(osPackage);
                }
            }

            return updates;
        }

        // Hardcoded rule: Only offer updates for models that are installed.
        private static List<FoundationPackageInfo> FilterOnModelUpdateRule(List<FoundationPackageInfo> updates, List<FoundationPackageInfo> installedPackages)
        {
            // Keeps only updates whose model is among the installed models, which drops cloud
            // entries for models the device does not have.
            Dictionary<string, string> installedModels = GetModelsFromPackages(installedPackages);
            return updates.FindAll(x => installedModels.ContainsKey(x.Model));
        }

        // Apply hardcoded update rules.
        private static List<FoundationPackageInfo> FilterUpdateRules(List<FoundationPackageInfo> updates, List<FoundationPackageInfo> installedPackages)
        {
            // The model filter runs first, so the OS rules see only updates for installed models.
            return FilterOnHardcodedOsUpdateRules(FilterOnModelUpdateRule(updates, installedPackages), installedPackages);
        }

        /// <summary>
        /// Collects cloud versions that are either not installed at all or newer than the installed
        /// package, then applies the update rules and the OS reshaping. Versions that match an
        /// installed package but are not newer are dropped.
        /// </summary>
        private static List<FoundationPackageInfo> CheckForNewVersions(List<SoftwareVersion> versions, List<FoundationPackageInfo> packages)
        {
            List<FoundationPackageInfo> upToDateList = new List<FoundationPackageInfo>();

            foreach (SoftwareVersion version in versions)
            {
                FoundationPackageInfo package = GetPackageForSoftwareVersion(version, packages);
                if (package == null)
                {
                    upToDateList.Add(SoftwareVersionToFoundationPackage(version));
                    continue;
                }
                if (SoftwareVersionIsNewer(version, package))
                {
                    upToDateList.Add(SoftwareVersionToFoundationPackage(version));
                    continue;
                }
            }

            return CheckForOsUpdates(FilterUpdateRules(upToDateList, packages));
        }

        // Reshape updates so multiple os updates (one per model) doesn't enter install queue.
        // From:    (model)   :(package)          = version
        //          dsm       :foundation.os      = 1
        //          dsm       :console            = 1
        //          tct       :foundation.os      = 2
        //          tct       :console            = 2
        //          tct       :rally              = 2
        //
        // To:      (model)   :(package)          = version
        //          dsm-os    :foundation.os      = 1
        //          dsm       :console            = 1
        //          tct-os    :foundation.os      = 2
        //          tct       :console            = 2
        //          tct       :rally              = 2
        private static List<FoundationPackageInfo> CheckForOsUpdates(List<FoundationPackageInfo> infos)
        {
            // allModels groups every update by model, while models keeps one OS update per model.
            Dictionary<string, List<FoundationPackageInfo>> allModels = new Dictionary<string, List<FoundationPackageInfo>>();
            Dictionary<string, FoundationPackageInfo> models = new Dictionary<string, FoundationPackageInfo>();

            foreach (FoundationPackageInfo info in infos)
            {
                // Collect all packages.
                if (!allModels.ContainsKey(info.Model))
                {
                    allModels.Add(info.Model, new List<FoundationPackageInfo>());
                }
                allModels[info.Model].Add(info);

                // Separate OS updates.
                if (info.Package.Contains(OS_UPDATE_PACKAGE))
                {
                    // When a model has several OS updates, the last one seen wins, after a log
                    // entry.
                    if (models.ContainsKey(info.Model))
                    {
                        Logger.GetLogger().Log("InstallerService: Multiple OS updates per model is not supported");
                        models.Remove(info.Model);
                    }
                    models.Add(info.Model, info);
                }
            }

            // Just send the list
            if (models.Values.Count == 0)
            {
                // With no OS updates, the input list is returned unchanged.
                return infos;
            }

            // Build the list
            List<FoundationPackageInfo> addedUpdates = new List<FoundationPackageInfo>();
            foreach (FoundationPackageInfo info in infos)
            {
                // Copy non-os updates.
                if (!info.Package.Contains(OS_UPDATE_PACKAGE))
                {
                    addedUpdates.Add(info);
                }
            }

            // Model is changed on the existing objects, so the caller's entries are altered, and
            // OS updates are appended after all other updates.
            foreach (FoundationPackageInfo info in models.Values)
            {
                // Splice os model: (dsm, foundation.os) becomes (dsm-os, foundation.os)
                info.Model = string.Format("{0}-{1}", info.Model, OS_TAG);
                addedUpdates.Add(info);
            }

            return addedUpdates;
        }

        /// <summary>
        /// Fetches cloud versions and turns them into SoftwareVersion entries; a null or empty
        /// response yields an empty list.
        /// </summary>
        private List<SoftwareVersion> CheckCloud()
        {
            List<SoftwareVersion> versions = new List<SoftwareVersion>();
            System.Collections.Generic.IList<JsonSoftwareVersion> jsonVersions = _galaxyClient.GetSoftwareVersions();
       
            if (jsonVersions == null || jsonVersions.Count == 0)
            {
                return versions;
            }
            versions = jsonVersions.Select(json => TransformJsonToSoftwareVersion(json)).ToList();

            // Only the first wildcard entry is expanded; it is replaced by one entry per model in
            // ALL_GEMINI_MODELS with the same package, version and URL.
            SoftwareVersion geminiVersion = versions.FirstOrDefault(x => x.Model == GEMINI_WILD_CARD);
            if (geminiVersion != null)
            {
                versions.Remove(geminiVersion);
                foreach (string model in ALL_GEMINI_MODELS)
                {
                    versions.Add(new SoftwareVersion(model.ToLower(), geminiVersion.Package, geminiVersion.Version, geminiVersion.Url));
                }

            }

            // Remove unknown packages in OTA list.
            // We're blindly removing any duplicate keys because OTA is either broken or needing another marking rule.
            // Needs a physical joblocation in gemini to be updated to send only a single package name.
            List<SoftwareVersion> removeList = new List<SoftwareVersion>();
            Dictionary<string, SoftwareVersion> knownPackages = new Dictionary<string, SoftwareVersion>();
            foreach (SoftwareVersion version in versions)
            {
                // Keyed on model and package, so the first occurrence of each pair is kept and
                // later ones are dropped.
                string key = string.Format("{0}:{1}", version.Model, version.Package);
                if (knownPackages.ContainsKey(key))
                {
                    removeList.Add(version);
                    continue;
                }
                knownPackages.Add(key, version);
            }

            removeList.ForEach(x => versions.Remove(x));

			// Remove packages in the cloud that we have already gone through phase i and ii on
            IList<SoftwareVersion> existingList = this._softwareRepository.List();
            // Except drops versions the repository already lists, using SoftwareVersion's
            // equality, and also removes duplicates within the result.
            return versions.Except(existingList).ToList();
        }

        private static void OnException(object exception)
        {
            // Only logs the error; nothing is reported to the listeners.
            Logger.GetLogger().Log("InstallerService: {0}", exception);
        }
    }
}
