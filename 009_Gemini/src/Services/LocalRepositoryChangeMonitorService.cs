/*
 * Records in preferences whether the local repository changed since the last successful sync. Each
 * LocalRepositoryChangedMessage sets the flag and stores the message for copying. Messages are
 * ignored from SyncStart until SyncStop or SyncFailed, when the service subscribes again. A
 * successful stop also clears the flag.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Shared;

namespace Gemini.Services
{
    public class LocalRepositoryChangeMonitorService
    {
        IMessenger _messenger;
        IPreferencesService _preferenceService;
        SyncAdapter _syncAdapter;

        public LocalRepositoryChangeMonitorService(IMessenger messenger, IPreferencesService preferenceService, SyncAdapter syncAdapter)
        {
            _messenger = messenger;
            _preferenceService = preferenceService;
            _syncAdapter = syncAdapter;
            Initialize();
        }

        void Initialize()
        {
            _messenger.Register<LocalRepositoryChangedMessage>(this, LocalRepoChanged);

            _syncAdapter.SyncStart += OnSyncStart;
            _syncAdapter.SyncFailed += OnSyncFailed;
            _syncAdapter.SyncStop += OnSyncStop;
        }

        /// <summary>
        /// After a failed sync the flag is left set, so changes recorded before it stay pending.
        /// </summary>
        void OnSyncFailed(Exception e)
        {
            _messenger.Register<LocalRepositoryChangedMessage>(this, LocalRepoChanged);
        }

        void OnSyncStart()
        {
            // Suspending change events until the sync is successfully complete.
            _messenger.Unregister<LocalRepositoryChangedMessage>(this, LocalRepoChanged);
        }

        void OnSyncStop()
        {
            // Sync complete. Reset the pref that tracks changes to the local repo.
            _preferenceService?.PutBool(PreferencesService.PREF_KEY_LOCAL_DB_CHANGED, false);
            // This runs only after a successful sync and clears the stored copy data.
            _preferenceService.SetNoCopyToMiteto();

            _messenger.Register<LocalRepositoryChangedMessage>(this, LocalRepoChanged);
        }

        void LocalRepoChanged(LocalRepositoryChangedMessage msg)
        {
            _preferenceService?.PutBool(PreferencesService.PREF_KEY_LOCAL_DB_CHANGED, true);
            _preferenceService?.PutCopyOfflineDataToMiteto(msg);
        }
    }
}
