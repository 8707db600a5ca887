/*
 * Registers an Android account of the configured type and uses it to run sync adapter syncs for
 * the given authority. The constructor, through InitService, picks up the first existing account
 * of that type, if any. Once an authentication token exists, InitiateSyncService either updates
 * that account's password or replaces it with a new account for the user. It then turns on
 * periodic and automatic sync and requests an immediate one. Every ContentResolver call works on
 * whichever account is held in _account.
 */
using System;
using LANLADOR.AppShell.Services.Interfaces;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Services.Android
{
    public class AppShellSyncService : ISyncService
    {
        private readonly Interfaces.ILogger _logger;
        private string SYNC_AUTHORITY;
        private bool _autoSync;
        private Account _account;
        private string _accountType;
        /// <summary>
        /// This is the period passed to AddPeriodicSync, in seconds, which gives one sync per
        /// minute.
        /// </summary>
        private long _timeIntervalInSec = 60;

        public AppShellSyncService(string syncAuthority, string accountType, bool autoSyncEnable)
        {
            SYNC_AUTHORITY = syncAuthority;
            _autoSync = autoSyncEnable;
            _accountType = accountType;
            _logger = ServiceLocator.Current.GetInstance<Interfaces.ILogger>();

            InitService();
        }

        public void InitService()
        {
            AccountManager accountManager = AccountManager.Get(Application.Context);
            var accounts = accountManager.GetAccountsByType(_accountType);
            _account = accounts.Length == 0 ? null : accounts[0];
        }

        public void InitiateSyncService(string username, string password)
        {
            // Nothing happens while there is no authentication token.
            if (LANLADOR.AppShell.AppCore.ApplicationConstants.AuthenticationToken != null) {
                AccountManager accountManager = AccountManager.Get(Application.Context);
                var accounts = accountManager.GetAccountsByType(_accountType);
                _account = accounts.Length == 0 ? null : accounts[0];
                // For the same user, only the stored password changes. For another user, or when
                // there is no account, the old account and its sync are removed first and then a
                // new account is added.
                if (_account != null && _account.Name == username) {
                    accountManager.SetPassword(_account, password);
                }
                else {
                    RemoveSync();

                    _account = new Account(username, _accountType);

                    accountManager.AddAccountExplicitly(_account, password, Bundle.Empty);
                }

                EnableAutoSync();

            }
        }

        public void RequestSync(){
            Bundle properties = new Bundle();
            // The manual and expedited extras make the framework run this sync right away, even
            // when automatic sync is off.
            properties.PutBoolean(ContentResolver.SyncExtrasExpedited, true);
            properties.PutBoolean(ContentResolver.SyncExtrasManual, true);
            ContentResolver.SetIsSyncable(_account, SYNC_AUTHORITY, 1);
            ContentResolver.RequestSync(_account, SYNC_AUTHORITY, properties);
        }

        public void EnableAutoSync()
        {
            if (_account != null) {
                ContentResolver.AddPeriodicSync(_account, SYNC_AUTHORITY, Bundle.Empty, _timeIntervalInSec);
                ContentResolver.SetSyncAutomatically(_account, SYNC_AUTHORITY, true);
                RequestSync();
            }
            else {
                _logger.Debug("AppShellSyncService::EnableAutoSync - Trying to start sync without having a valid Account.");
            }
        }

        public void DisableAutoSync() {
            // This only clears the automatic-sync setting; the periodic sync added in
            // EnableAutoSync is not removed here.
            if (_account != null && ContentResolver.GetSyncAutomatically(_account, SYNC_AUTHORITY)) {
                ContentResolver.SetSyncAutomatically(_account, SYNC_AUTHORITY, false);
            }
        }

        public void RemoveSync()
        {
            if (_account != null) {
                try
                {
                    DisableAutoSync();
                    AccountManager accountManager = AccountManager.Get(Application.Context);
                    // Removal failures are logged, not thrown, so InitiateSyncService still goes
                    // on to add the new account.
                    accountManager.RemoveAccount(_account, null, null, null);
                }
                catch (Exception e)
                {
                    _logger.Exception("Error in AppShellSyncService RemoveSync: ", e);
                }
            }
        }
    }
}
