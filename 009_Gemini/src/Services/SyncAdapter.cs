using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Android.Content;
using Android.OS;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using Gemini.Models.Entities;
using Gemini.Preferences;
using Gemini.Providers;
using Gemini.Services.Sync;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Shared;
using Gemini.DependencyInjection;

namespace Gemini.Services
{
    public class SyncAdapter : AbstractThreadedSyncAdapter
    {
        public delegate void SynchEventHandler();

        public delegate void SynchFailedEventHandler(Exception e);

        public event SynchEventHandler SyncStart;

        public event SynchEventHandler SyncStop;

        public event SynchFailedEventHandler SyncFailed;

        public bool IsSyncing { get; private set; }

        protected internal readonly IProjectSyncOperation _projectSyncDelegate;
        protected internal readonly ITestSetupSyncOperation _testSetupSyncDelegate;
        protected internal readonly ILimitSyncOperation _limitSyncDelegate;
        protected internal readonly CloudConnectionStateService _cloudConnectionState;
        protected internal readonly StaticConfigurationService _StaticConfigurationService;
        protected internal readonly IAccountService _accountService;
        private readonly IMessenger _messenger;

        protected internal ILogger _logger;

        private SyncServiceHelper _syncHelper;

        private bool isWakeInitialized;

        public SyncAdapter(Context context, bool autoInitialize, SimpleDI simpleDi, ILogger logger) : base(context, autoInitialize)
        {
            _accountService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAccountService>();
            _messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();
            _projectSyncDelegate = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProjectSyncOperation>();
            _testSetupSyncDelegate = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITestSetupSyncOperation>();
            _limitSyncDelegate = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILimitSyncOperation>();
            _StaticConfigurationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<StaticConfigurationService>();
            _cloudConnectionState = CommonServiceLocator.ServiceLocator.Current.GetInstance<CloudConnectionStateService>();
            _logger = logger;
            _syncHelper = new SyncServiceHelper(this);

            // A SyncMessage runs a sync directly, without the sync framework, so extras,
            // authority, provider and syncResult are all null in that path.
            _messenger.Register<SyncMessage>(this, (SyncMessage msg) =>
            {
                var mainAccount = (_accountService as AccountService).GetAccount();
                OnPerformSync(mainAccount, null, null, null, null);
            });
        }

        private IWakeLockService WakeLockService { get; set; }

        private IWakeLock Lock { get; set; }

        /// <summary>
        /// async void: the framework regards the sync as done at the first await. Exceptions inside
        /// the try are caught and do not reach the caller.
        /// </summary>
        public override async void OnPerformSync(global::Android.Accounts.Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult)
        {
            // Get the wake lock service, only once
            if (!isWakeInitialized)
            {
                // The wake lock is fetched lazily on the first sync and reused for every later
                // sync.
                WakeLockService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IWakeLockService>();

                Lock = WakeLockService.RequestLock("turbo_sync");

                isWakeInitialized = true;
            }

            SyncServiceHelper.DisplaySyncStats(account, DateTime.Now.ToLongTimeString() + " SyncAdapter.OnPerformSync before sync");
            _logger.Information($"SyncAdapter.OnPerformSync CloudConnectState={_cloudConnectionState.ConnectionState}");

            // No sync runs during a database upgrade. FullSync stays set, and a deferred message
            // records the request so a full sync can happen later.
            if (DatabaseHelper.PerformingStandardDbUpgrade || DatabaseHelper.PerformingDataDepositUpgrade)
            {
                _logger.Information("SyncAdapter.OnPerformSync - app upgrade in process. skipping sync for now");
                if (SyncServiceHelper.FullSync)
                {
                    _messenger.Send(new FullSyncDeferredMessage(DateTime.Now));
                }
                return;
            }

            // When not connected, nothing runs and none of SyncStart, SyncStop or SyncFailed is
            // raised.
            if (_cloudConnectionState.ConnectionState == CloudConnectionStateEnum.Online)
            {
                _cloudConnectionState.CheckConnectivity($"SyncAdapter.OnPerformSync about to begin sync", true);

                // Must be balanced by EndSync, which the finally block below always calls.
                _cloudConnectionState.StartSync();

                IsSyncing = true;

                SyncStart?.Invoke();

                try
                {
                    // Acquire the wake lock if one is available
                    if (Lock != null && !Lock.IsHeld())
                    {
                        Lock.Acquire();

                        _logger.Debug("SyncAdapter.OnPerformSync() lock acquired");
                    }

                    // Configuration is refreshed only on a full sync, before the data syncs that
                    // may depend on it.
                    if (SyncServiceHelper.FullSync)
                    {
                        _cloudConnectionState.CheckConnectivity($"SyncAdapter.OnPerformSync about to invoke configuration service", true);
                        await _StaticConfigurationService.Update();
                    }

                    // The order is fixed: limits, then test setups, then projects.
                    _cloudConnectionState.CheckConnectivity($"SyncAdapter.OnPerformSync about to sync limits.", true);
                    _limitSyncDelegate.Sync(SyncServiceHelper.FullSync);

                    _cloudConnectionState.CheckConnectivity($"SyncAdapter.OnPerformSync about to sync test setups", true);
                    _testSetupSyncDelegate.Sync(SyncServiceHelper.FullSync);

                    _cloudConnectionState.CheckConnectivity($"SyncAdapter.OnPerformSync about to sync projects.", true);
                    await _projectSyncDelegate.SyncAsync(SyncServiceHelper.FullSync);

                    IsSyncing = false;

                    if (SyncStop != null)
                    {
                        _logger.Information($"{GetType()} Calling SyncStop");
                        SyncStop();
                    }
                    // Cleared only after every step succeeds, so a failed full sync is retried as
                    // a full sync.
                    SyncServiceHelper.FullSync = false;
                }
                catch (Exception e)
                {
                    _logger.Error($"{GetType()}.OnPerformSync {DateTime.Now} Error during sync={e}");
                    IsSyncing = false;
                    SyncFailed?.Invoke(e);
                    _messenger.Send(new SyncFailedMessage());
                    _cloudConnectionState.SyncFailed();
                }
                finally
                {
                    int syncs = _cloudConnectionState.EndSync();

                    _logger.Information($"{GetType()} {DateTime.Now.ToLongTimeString()}.OnPerformSync {syncs} syncs remaining inprocess.");

                    SyncServiceHelper.DisplaySyncStats(account, DateTime.Now.ToLongTimeString() + "SyncAdapter.OnPerformSync before task delay");

                    // If automatic sync is off, the method waits 2 × 60 × 1000 = 120000 ms. It
                    // then turns automatic sync back on, but only if the connection is still up.
                    // The wake lock stays held through this wait.
                    if (!SyncServiceHelper.IsAutoSync(account))
                    {
                        await WaitForIt(2 * 60 * 1000);
                        if (_cloudConnectionState.ConnectionState == CloudConnectionStateEnum.Online)
                        {
                            SyncServiceHelper.EnableAutomaticSync(account, true);
                        }

                        SyncServiceHelper.DisplaySyncStats(account, DateTime.Now.ToLongTimeString() + "SyncAdapter.OnPerformSync after task delay");
                    }

                    // Release the wake lock device if one is available
                    if (Lock != null && Lock.IsHeld())
                    {
                        Lock.Release();
                        _logger.Debug("SyncAdapter.OnPerformSync() lock released");
                    }
                }
            }
        }

        private async Task WaitForIt(int timeToWaitInMs)
        {
            await Task.Delay(timeToWaitInMs);
        }
    }
}
