/*
 * Each instance attaches logging handlers to a SyncAdapter's SyncStart, SyncStop and SyncFailed
 * events and detaches them when finalized. The static methods use ContentResolver with
 * SYNC_AUTHORITY to request syncs, to set and read automatic sync, and to log periodic and current
 * syncs. The static FullSync flag is shared with SyncAdapter, which reads it to choose between
 * full and incremental work. A successful pass clears it, and so does this helper's SyncStop
 * handler.
 */
using Android.Accounts;
using Android.Content;
using Android.OS;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using Gemini.DependencyInjection;
using Gemini.Preferences;
using Gemini.Providers;
using System;

namespace Gemini.Services
{
    /// <summary>
    /// Static helpers around ContentResolver for the "com.lanlador.gemini" authority, plus a per-adapter
    /// listener for sync events.
    /// </summary>
    public class SyncServiceHelper
    {
        public static readonly string SYNC_AUTHORITY = "com.lanlador.gemini";
        volatile bool _isInitialized;
        /// <summary>
        /// Static, so the adapter passed to the most recent constructor is the one every instance's
        /// finalizer detaches from.
        /// </summary>
        private static SyncAdapter _syncAdapter = null;
        private SimpleDI _simpleDi;
        /// <summary>
        /// Assigned only in InitializeService; the static methods that log, such as
        /// DisplaySyncStats, rely on an instance having been constructed first.
        /// </summary>
        private static LANLADOR.AppShell.Services.Interfaces.ILogger _logger;

        public static bool FullSync { get; set; }

        public SyncServiceHelper(SyncAdapter syncAdapter)
        {
            _syncAdapter = syncAdapter;
            Initialize();
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the helper; a failure while detaching is
        /// logged rather than rethrown.
        /// </summary>
        ~SyncServiceHelper()
        {
            try
            {
                _syncAdapter.SyncStart -= SyncStart;
                _syncAdapter.SyncStop -= SyncStop;
                _syncAdapter.SyncFailed -= SyncFailed;

                Logger.GetLogger().Log("[SyncService.OnDestroy()] Successfully destroyed..");
            }
            catch (Exception e)
            {
                _logger.Error($"OnDestroy() Error removing event handlers {e}");
            }
        }

        void SyncStart()
        {
            _logger.Information($"[SyncService.SyncStart()] Sync running full sync? {FullSync}");
        }

        void SyncStop()
        {
            FullSync = false;
            _logger.Information("[SyncService.SyncFinished()] Sync finished");
        }

        void SyncFailed(Exception e)
        {
            Logger.GetLogger().Log("{0} Sync Failed {1}", DateTime.Now, e);
        }

        public static void RequestSync(Account account)
        {
            var extras = new Bundle();
            // Expedited and manual ask the sync manager to run the request right away, ignoring
            // backoff and the account's automatic-sync setting.
            extras.PutBoolean(ContentResolver.SyncExtrasExpedited, true);
            extras.PutBoolean(ContentResolver.SyncExtrasManual, true);

            ContentResolver.RequestSync(account, SYNC_AUTHORITY, extras);
        }

        public static void OnlyUpload(Account account)
        {
            var extras = new Bundle();
            extras.PutBoolean(ContentResolver.SyncExtrasExpedited, true);
            extras.PutBoolean(ContentResolver.SyncExtrasManual, true);
            // Same request as RequestSync, with the upload extra added.
            extras.PutBoolean(ContentResolver.SyncExtrasUpload, true);

            ContentResolver.RequestSync(account, SYNC_AUTHORITY, extras);
        }

        public static void EnableAutomaticSync(Account account, bool syncAutomatically)
        {
            ContentResolver.SetSyncAutomatically(account, SYNC_AUTHORITY, syncAutomatically);
            DisplaySyncStats(account, "SyncService.EnableAutomaticSync after setting:");
        }

        public static bool IsAutoSync(Account account)
        {
            return ContentResolver.GetSyncAutomatically(account, SYNC_AUTHORITY);
        }

        /// <summary>
        /// Reads the account's periodic syncs and the current syncs and logs each one with the
        /// caller label from; extras are inspected only for the upload flag.
        /// </summary>
        public static void DisplaySyncStats(Account account, string from = "", Bundle extras = null)
        {
            var periodicSyncs = ContentResolver.GetPeriodicSyncs(account, SYNC_AUTHORITY);
            var syncs = ContentResolver.CurrentSyncs;

            _logger.Information($"SyncService.DisplaySyncStats called from [{from}] syncing automatically? {ContentResolver.GetSyncAutomatically(account, SYNC_AUTHORITY)}");
            Console.WriteLine($"SyncService.DisplaySyncStats using local database {DatabaseHelper.CurrentWritableDatabase}");

            if (extras != null)
            {
                _logger.Information($"SyncService.DisplaySyncStats SyncExtrasUpload? {extras?.Get(ContentResolver.SyncExtrasUpload)}");
            }

            foreach (var periodic in periodicSyncs)
            {
                _logger.Information($"SyncService.DisplaySyncStats PeriodicSync Time interval = {periodic.Period} for {periodic}");
            }

            foreach (var sync in syncs)
            {
                _logger.Information($"SyncService.DisplaySyncStats CurrentSync StartTime = {sync.StartTime} for {sync}");
            }
        }

        public static void DisableAutomaticSync(Account account)
        {
            // Writes the setting only when it is currently on, so an account that is already
            // disabled is left untouched.
            if (ContentResolver.GetSyncAutomatically(account, SYNC_AUTHORITY))
            {
                ContentResolver.SetSyncAutomatically(account, SYNC_AUTHORITY, false);
            }
        }

        void Initialize()
        {
            // The flag is per instance, so it only stops one helper from subscribing twice; a
            // second helper on the same adapter adds a second set of handlers.
            if (_isInitialized)
                return;

            InitializeService();
            _isInitialized = true;
        }

        void InitializeService()
        {
            _syncAdapter.SyncStart += SyncStart;
            _syncAdapter.SyncStop += SyncStop;
            _syncAdapter.SyncFailed += SyncFailed;

            _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<LANLADOR.AppShell.Services.Interfaces.ILogger>();
        }
    }
}
