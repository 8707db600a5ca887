/*
 * Keeps track of the signed-in user through the Android AccountManager and its stored password.
 * SignIn authenticates with the Galaxy client, loads the user's organizations, stores the account
 * and raises SignedIn. SignOut turns off push and automatic sync, raises SignedOut and removes the
 * account; if a sync is running, the removal waits until the sync ends. The current organization
 * is kept as user data on the account and copied to preferences. A network reconnect starts
 * automatic sign-in from the stored account. Messenger registrations link the logout, the switch
 * to the offline database and deferred full syncs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Gemini.Client;
using Gemini.Exceptions;
using Gemini.Providers;
using Gemini.Shared;
using Xamarin.Forms.Internals;
using System.Diagnostics;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Connectivity;
using Gemini.Shared.Services;
using Mindscape.Raygun4Net;

namespace Gemini.Services
{
    public class AccountService : IAccountService
    {
        private IGalaxyClient _galaxyClient;
        private LANLADOR.AppShell.Services.Interfaces.ILogger _logger;
        private readonly IPreferencesService _preferencesService;
        private readonly AccountManager _accountManager;
        private Context _context;
        private CloudConnectionStateService _cloudConnectionState;
        private IMessenger _messenger;
        private IPushNotificationService _pushNotificationService;

        /// <summary>
        /// Keys for AccountManager user data on the current account. SetCurrentOrganization writes
        /// them, ClearCurrentOrganization blanks them, and the CurrentOrganization properties read
        /// them.
        /// </summary>
        public static readonly string CURRENT_ORGANIZATION_ID = "CURRENT_ORGANIZATION_ID";
        public static readonly string CURRENT_ORGANIZATION_NAME = "CURRENT_ORGANIZATION_NAME";
        /// <summary>
        /// Account type used both when the account is created and when it is looked up; GetAccount
        /// takes the first account of this type.
        /// </summary>
        public static readonly string ACCOUNT_TYPE = "droid.gemini.lanlador.com";

        public event AuthenticationStatusEventHandler SignedIn;
        public event AuthenticationStatusEventHandler SignedOut;
        public Account CurrentAccount { get; private set; }

        public string AccountName
        {
            get { return CurrentAccount?.Name; }
        }

        /// <summary>
        /// True when an account is set in memory, not when the network is up. The offline sign-in
        /// in FetchLocalAccountAndSignIn also makes this true.
        /// </summary>
        public bool Online
        {
            get { return CurrentAccount != null; }
        }

        /// <summary>
        /// Starts empty so HasAnyOrganization works before sign-in. It is replaced on each
        /// successful SignIn and cleared in CompleteLogoutProcess.
        /// </summary>
        public List<Organization> Organizations { get; private set; }

        public bool HasAnyOrganization
        {
            get { return Organizations != null && Organizations.Any(); }
        }

        public bool IsMultiOrganization
        {
            get { return HasAnyOrganization && Organizations.Count > 1; }
        }

        public string CurrentOrganizationId
        {
            // Read from AccountManager on every access rather than cached. Null with no account,
            // and an empty string after ClearCurrentOrganization.
            get { return CurrentAccount != null ? _accountManager.GetUserData(CurrentAccount, CURRENT_ORGANIZATION_ID) : null; }
        }

        public string CurrentOrganizationName
        {
            get { return CurrentAccount != null ? _accountManager.GetUserData(CurrentAccount, CURRENT_ORGANIZATION_NAME) : null; }
        }

        /// <summary>
        /// Does nothing if either the account or the organization is null. It also saves the
        /// last-organization preference, which the offline sign-in path requires.
        /// </summary>
        public void SetCurrentOrganization(Organization organization)
        {
            if (CurrentAccount == null || organization == null)
            {
                return;
            }

            _accountManager.SetUserData(CurrentAccount, CURRENT_ORGANIZATION_NAME, organization.Name);
            _accountManager.SetUserData(CurrentAccount, CURRENT_ORGANIZATION_ID, organization.Id);
            _preferencesService.PutLastOrganization(organization);
            _logger.Information("Current Organization : " + organization.Name);
        }

        /// <summary>
        /// Blanks the values rather than removing them, so CurrentOrganizationId becomes empty and
        /// RunFullSyncPostSignIn returns early.
        /// </summary>
        public void ClearCurrentOrganization()
        {
            _accountManager.SetUserData(CurrentAccount, CURRENT_ORGANIZATION_NAME, "");
            _accountManager.SetUserData(CurrentAccount, CURRENT_ORGANIZATION_ID, "");
        }

        /// <summary>
        /// The cloud connection state and the messenger come from the service locator, so both must
        /// be registered before this constructor runs. The reconnect handler stays registered for
        /// the life of the service.
        /// </summary>
        public AccountService(Context context, IGalaxyClient galaxyClient, LANLADOR.AppShell.Services.Interfaces.ILogger logger,
            IPreferencesService preferencesService,
            IPushNotificationService pushNotificationService)
        {
            _context = context;
            _logger = logger;
            _galaxyClient = galaxyClient;
            _preferencesService = preferencesService;
            _accountManager = AccountManager.Get(context);
            _pushNotificationService = pushNotificationService;
            Organizations = new List<Organization>();
            _cloudConnectionState = ServiceLocator.Current.GetInstance<CloudConnectionStateService>();
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();

            _messenger.Register<NetworkConnectionStateChangedMessage>(this, SignInAfterNetworkReConnect);

        }

        /// <summary>
        /// SignOut registers this handler. When the state first becomes Offline, it switches to the
        /// default database on a background thread and unregisters, so it acts once per sign-out.
        /// An Offline message while already Offline is only logged.
        /// </summary>
        private void OnCloudConnectionOffline(CloudConnectStateChangedMessage msg)
        {
            if (msg.CurrentState == CloudConnectionStateEnum.Offline)
            {
                if (msg.PreviousState != CloudConnectionStateEnum.Offline)
                {
                    Task.Run(() =>
                    {
                        DatabaseHelper.SwitchToDefaultDatabase(Application.Context);
                    });
                    _messenger.Unregister<CloudConnectStateChangedMessage>(this);
                }
                else
                {
                    _logger.Error("{0}.OnCloudConnectLogout received a .Disconnected message when state was already .Disconnected!", this.GetType());
                }
            }
        }

        /// <summary>
        /// Does nothing without an account. The static FullSync flag is set before RequestSync so
        /// the request picks it up.
        /// </summary>
        public void Sync(bool fullSync = false)
        {
            if (CurrentAccount != null)
            {
                SyncServiceHelper.FullSync = fullSync;
                SyncServiceHelper.RequestSync(CurrentAccount);
            }
        }

        /// <summary>
        /// Automatic sign-in from the stored account; it stops if there is no account or the
        /// connection is Paused. With no network, it signs in locally only if preferences hold both
        /// a last organization and a last user id. That sets CurrentAccount without contacting the
        /// server and leaves Organizations unchanged. With network, it authenticates with the
        /// stored password. Any other network state does nothing.
        /// </summary>
        public void FetchLocalAccountAndSignIn()
        {
            var account = GetAccount();

            if (account == null)
            {
                return;
            }

            if (_cloudConnectionState.ConnectionState == CloudConnectionStateEnum.Paused)
            {
                return;
            }

            var password = _accountManager.GetPassword(account);

            // If connection state is Disconnected, don't auto-login
            if (_cloudConnectionState.NetworkState == NetworkStateEnum.NetworkUnavailable)
            {
                var lastOrg = _preferencesService.GetLastOrganization();
                var lastUserId = _preferencesService.GetLastUserId();

                if (lastOrg != null && !string.IsNullOrEmpty(lastUserId))
                {
                    CurrentAccount = account;
                    SignedIn?.Invoke();
                }
            }
            // We have an offline-enabled account with network connection, validate this user against the server and run a full sync
            else if (_cloudConnectionState.NetworkState == NetworkStateEnum.NetworkAvailable)
            {
                // On failure SignIn calls SignOut, which removes the stored account, so a failed
                // automatic login also drops the saved credentials.
                SignIn(account.Name, password, RunFullSyncPostSignIn, (ex) =>
                {
                    HandleAutoAuthenticationException(ex, account);
                });
            }
        }

        private void HandleAutoAuthenticationException(Exception ex, Account account)
        {
            // SignIn's empty-token path calls failed with null, so a substitute exception gives
            // the log and the message some text.
            ex = ex ?? new Exception("Authentication returned an empty token");
            _logger.Exception(string.Format("{0}.HandleAutoAuthenticationException automatic login failed at {1}",
                    this.GetType(), DateTime.Now.ToLongTimeString()), ex);

            _messenger.Send<AutoLoginFailedGenericErrorMessage>(new AutoLoginFailedGenericErrorMessage(ex.ToString()));
        }

        public void SignInAfterNetworkReConnect(NetworkConnectionStateChangedMessage msg)
        {
            // Acts only on a change from Unavailable to Available, and only while the cloud
            // connection is not already Online.
            if ((msg.PreviousState == NetworkStateEnum.NetworkUnavailable)
                && (msg.CurrentState == NetworkStateEnum.NetworkAvailable)
                && (_cloudConnectionState.ConnectionState != CloudConnectionStateEnum.Online)
            )
            {
                FetchLocalAccountAndSignIn();
            }
        }

        /// <summary>
        /// Works inside the authentication callback. An exception or an empty token calls failed
        /// and then SignOut. After that, organizations are fetched, the account is created, the
        /// user id is saved, the cloud state is logged in, and SignedIn and success are raised, in
        /// that order.
        /// </summary>
        public void SignIn(string email, string password, Action success, Action<Exception> failed)
        {
            _galaxyClient.Authenticate(email, password, (token, exception) =>
            {
                if (exception != null)
                {
                    failed?.Invoke(exception);
                    SignOut();
                    return;
                }
                
                if (string.IsNullOrEmpty(token))
                {
                    // Null is passed for an empty token; HandleAutoAuthenticationException
                    // replaces it with a message.
                    failed?.Invoke(null);
                    SignOut();
                    return;
                }

                try
                {
                    // Fetch user's organizations and update the model
                    var returnedOrganizations = _galaxyClient.GetOrganizations();
                    if (returnedOrganizations == null || !returnedOrganizations.Any())
                    {
                        // Caught by the handler below, which reports the failure and signs out, so
                        // a user with no organizations is never left signed in.
                        throw new OrganizationNotFoundException(email);
                    }
                    this.Organizations = returnedOrganizations.Select(a => a.ToOrganization()).ToList();
                    _logger.Information("User belongs to the following organizations:");
                    foreach (var x in Organizations)
                    {
                        _logger.Information("Organization " + x.Id + " " + x.Name);
                    }

                    // The account is added to AccountManager only after organizations load, so a
                    // failure before this point stores no account.
                    CurrentAccount = CreateAccount(email, password);

                    // Persist last user id in SharedPreferences, to let user offline login without specifying his/her identifier
                    _preferencesService.PutLastUserId(email);
                    _logger.Information("Current UserId : " + email);

                    if (!string.IsNullOrEmpty(CurrentOrganizationName)) _logger.Information("Current Organization : " + CurrentOrganizationName);

                    // The paused state from the last session is read before LogIn and applied
                    // again with Pause afterwards, so a user who paused stays paused after signing
                    // in.
                    var lastStateWasPaused = (_preferencesService.LastCloudConnectionState == CloudConnectionStateEnum.Paused);
                    _cloudConnectionState.LogIn();
                    if (lastStateWasPaused) Pause();

                    SignedIn?.Invoke();
                    success?.Invoke();

                    // We want Raygun to immediately identify the current user whenever login occurs
                    if (RaygunClient.Current != null)
                    {
                        RaygunClient.Current.User = CurrentAccount != null ? CurrentAccount.Name : null;
                    }
                }
                catch (Exception e)
                {
                    // Any exception thrown from this try block lands here, including one from the
                    // SignedIn or success handlers. failed is logged and called only when it was
                    // supplied, but SignOut runs either way.
                    if (failed != null)
                    {
                        _logger.Error(string.Format("Login failed for user {0} with exception {1}", email, e));
                        failed(e);
                    }

                    SignOut();
                }
            });
        }

        /// <summary>
        /// LoggingOut is called first. Push is unregistered and automatic sync is turned off only
        /// when an account is set. SignedOut is raised before the account is removed.
        /// </summary>
        public void SignOut()
        {
            _cloudConnectionState.LoggingOut();

            if (CurrentAccount != null)
            {
                UnregisterForPush(_context);
                SyncServiceHelper.DisableAutomaticSync(CurrentAccount);
            }

            // We want Raygun to immediately clear the current user and no longer associate crashes with that user
            if (RaygunClient.Current != null)
            {
                RaygunClient.Current.User = null;
            }

            SignedOut?.Invoke();

            // Register for messages that indicate the local database is closed and we're offline
            _messenger.Register<CloudConnectStateChangedMessage>(this, OnCloudConnectionOffline);

            // Start immediately to do the logout process if no sync in progress
            if(_cloudConnectionState.SyncState == CloudSyncStateEnum.NotSyncing)
            {
                CompleteLogoutProcess();
            }
            else
            {
                _logger.Information(string.Format("{0}.SignOut was trying to sign out but there's a sync running:{1}",_cloudConnectionState.SyncState, this.GetType()));
                // If we are in the middle of a sync we need to subscribe to the eventual sync completion and fire the CloudConnectStateChangedMessage at that time.
                _messenger.Register<CloudSyncStateChangedMessage>(this, OnCloudSyncStateChangedNotSyncing);
            }
        }

        /// <summary>
        /// The account removal starts without a callback or handler. Organizations and
        /// CurrentAccount are cleared before LogOut.
        /// </summary>
        private void CompleteLogoutProcess()
        {
            if (CurrentAccount != null)
            {
                _accountManager.RemoveAccount(CurrentAccount, null, null);
            }

            Organizations.Clear();
            CurrentAccount = null;

            _cloudConnectionState.LogOut();
        }

        private void OnCloudSyncStateChangedNotSyncing(CloudSyncStateChangedMessage msg)
        {
            // Only NotSyncing unregisters and completes logout; any other sync state keeps the
            // handler waiting.
            if (msg.CurrentState ==  CloudSyncStateEnum.NotSyncing)
            {
                _messenger.Unregister<CloudSyncStateChangedMessage>(this);
                _logger.Debug(string.Format("{0}.OnCloudSyncStateChanged was invoked and now we're ready to log out {1}", this.GetType(), msg.CurrentState));

                CompleteLogoutProcess();
            }
            else
            {
                _logger.Debug(string.Format("{0}.OnCloudSyncStateChanged was invoked but syncing is still occurring:{1}", this.GetType(), msg.CurrentState));
            }
        }

        public void Pause()
        {
            _cloudConnectionState.Pause();
        }

        public void Resume()
        {
            _cloudConnectionState.Resume();
        }

        /// <summary>
        /// Returns without turning on sync or push if no organization is selected. Automatic sync
        /// is enabled with syncAutomatically set to false, push registration starts, and a full
        /// sync is requested. The deferral handler is registered before the request so a deferred
        /// sync can be run again later.
        /// </summary>
        public void RunFullSyncPostSignIn()
        {
            if (string.IsNullOrEmpty(CurrentOrganizationId))
                return;

            SyncServiceHelper.EnableAutomaticSync(CurrentAccount, syncAutomatically:false);

            RegisterForPush(_context);

            SyncServiceHelper.FullSync = true;

            _messenger.Register<FullSyncDeferredMessage>(this, OnFullSyncDeferred);
            SyncServiceHelper.RequestSync(CurrentAccount);
        }

        private void OnFullSyncDeferred(FullSyncDeferredMessage msg)
        {
            _logger.Information(string.Format("{0} waiting for completion of app upgrade before requesting a new full sync orginally scheduled to occur{1} ", this.GetType(), msg.TimeSyncShouldHaveHappened));
            // A deferred full sync is requested again only once the app upgrade reports that it is
            // complete.
            _messenger.Register<AppUpgradeCompleteMessage>(this, OnAppUpgradeComplete);
        }

        private void OnAppUpgradeComplete(AppUpgradeCompleteMessage msg)
        {
            _logger.Information(string.Format("{0} app upgrade status is complete as of {1}. About to request a full sync.", this.GetType(), msg.UpgradeCompleteTime));
            // The static FullSync flag is set again so this second request is also a full sync.
            SyncServiceHelper.FullSync = true;
            SyncServiceHelper.RequestSync(CurrentAccount);
        }

        private Account CreateAccount(string email, string password)
        {
            var account = new Account(email, ACCOUNT_TYPE);
            // The password is stored with the account; FetchLocalAccountAndSignIn and GetPassword
            // read it back.
            _accountManager.AddAccountExplicitly(account, password, null);

            return account;
        }

        public Account GetAccount()
        {
            var accounts = _accountManager.GetAccountsByType(ACCOUNT_TYPE);
            // Returns null when no account of this type exists; if there are several, the first
            // one is used.
            return accounts.Any() ? accounts[0] : null;
        }

        public string GetPassword()
        {
            var account = GetAccount();

            // Returns an empty string rather than null when no account is stored.
            return account == null ? string.Empty : _accountManager.GetPassword(account);
        }

        private void RegisterForPush(Context context)
        {
            // Push registration starts and is not awaited.
            _pushNotificationService.RegisterAsync();
        }

        private void UnregisterForPush(Context context)
        {
            // The local push unregistration is started and not awaited. A server-side unregister
            // failure is logged and swallowed so SignOut can go on.
            _pushNotificationService.UnregisterAsync();
            try
            {
                _galaxyClient.Unregister();
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("{0}.UnregisterForPush failed due to the following exception:{1}", this.GetType(), e));
            }
        }

        /// <summary>
        /// Checks the stored account, unlike Online, which checks the in-memory account. The two
        /// can differ, for example before FetchLocalAccountAndSignIn has run.
        /// </summary>
        public bool IsSignedIn()
        {
            return GetAccount() != null;
        }
    }
}
