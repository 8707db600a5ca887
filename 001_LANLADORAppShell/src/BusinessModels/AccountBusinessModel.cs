/*
 * Handles the account lifecycle: signing in against a remote service, replacing the locally cached
 * organizations, registering push-notification tokens with the server, starting a full sync, and
 * signing out. The constructor subscribes to three messenger messages. Token messages go to
 * OnRegistrationTokenReceived, sync-status messages update IsSyncing, and account messages trigger
 * Sync and/or Logout. State is shared through the static ApplicationConstants (authentication
 * token, user name, selected organization) and the IsSyncing flag, which WaitToCompleteSync polls.
 * Logout waits for any running sync and checks for unsynced items, asking for confirmation if
 * there are any, before SignOut unregisters the token, clears credentials and sync, and broadcasts
 * the empty account state.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage.Result;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using Plugin.Connectivity.Abstractions;
using Models = LANLADOR.AppShell.DAL.DataStorage;
using MVVM = GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.Kernel.AppCore.Messages;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using CommonServiceLocator;
using LANLADOR.AppShell.BusinessModels.Interfaces;

namespace LANLADOR.AppShell.BusinessModels
{
    /// <summary>
    /// Creating an instance has side effects beyond storing dependencies: the constructor registers
    /// three messenger handlers on the injected messenger, with this instance as recipient.
    /// </summary>
    public class AccountBusinessModel : IAccountBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly IAccountOperation _accountOperation;
        private readonly ILogger _logger;
        private readonly IConnectivity _connectivity;
        private readonly IRemoteNotificationService _notificationService;
        private readonly ISyncService _syncService;
        private readonly MVVM.IMessenger _messenger;

        /// <summary>
        /// Indicates that a syncronization is in process.
        /// </summary>
        public bool IsSyncing { get; set; } = false;

        public AccountBusinessModel(
            IDalManager dalManager, 
            IAccountOperation accountOperation, 
            ILogger logger,
            IConnectivity connectivity,
            IRemoteNotificationService notificationService,
            ISyncService syncService,
            MVVM.IMessenger messenger)
        {
            _logger = logger;
            _connectivity = connectivity;
            _dalManager = dalManager;
            _accountOperation = accountOperation;
            _notificationService = notificationService;
            _syncService = syncService;
            _messenger = messenger;

            // OnRegistrationTokenReceived is async void, so this handler returns before device
            // registration with the server finishes; its errors are logged inside that method.
            _messenger.Register<RemoteNotificationTokenReceivedMessage>(this,
                msg => { OnRegistrationTokenReceived(this, msg); });

            _messenger.Register<SyncStatusChangedMessage>(this, synServiceMsg =>
            {
                // This handler is the only place in this class that writes IsSyncing, so
                // WaitToCompleteSync can end only after a message reports Syncing as false.
                IsSyncing = synServiceMsg.Syncing;
            });

            // The messenger does not await this async handler. When a message sets both Sync and
            // Logout, Logout starts only after Sync has finished or failed, because Sync is
            // awaited first.
            _messenger.Register<AccountMessage>(this, async accountMsg =>
            {
                if (accountMsg.Sync)
                {
                    try
                    {
                        await Sync();
                    }
                    catch (Exception e)
                    {
                        // A sync failure is logged and swallowed, so a Logout requested in the
                        // same message still runs.
                        _logger.Exception("AccountBusinessModel : Sync Error ", e, GetType(), nameof(Sync));
                    }
                }
                
                if (accountMsg.Logout)
                {
                    Logout();
                }
            });

        }

        /// <summary>
        /// Returns a ReplyData whose Result tells success and whose Message holds a translated text
        /// on failure. The checks run in order: no connectivity, rejected credentials, and an empty
        /// or null organization list each return false with their own message. Any exception
        /// anywhere in the steps becomes a generic error reply instead of propagating.
        /// </summary>
        public async Task<ReplyData> Authenticate(string username, string password)
        {
            try
            {
                // Step 1: Is there connectivity?
                if (!_connectivity.IsConnected)
                {
                   return new ReplyData() { Message = Translations.MitetoClient_CheckConnectivity_Message, Result = false };
                }

                // Step 2: Authenticate
                if (!await _accountOperation.Authenticate(username, password))
                {
                    return new ReplyData() { Message = Translations.ViewModel_Login_InvalidCredentials, Result = false };
                }

                _logger.Information($"{GetType()} authentication successful.", callerMember: nameof(Authenticate));

                // Step 3: Register for Notifications
                await _notificationService.RegisterAsync();
                _logger.Information($"{GetType()} registered for notifications.", callerMember: nameof(Authenticate));


                // Step 4: Read available organizations and cache locally.
                var organizations = await _accountOperation.GetOrganizations();

                // Logout if no organization exists or invalid credentials
                if (organizations == null || !organizations.Any())
                {
                    _logger.Warning($"{GetType()} no organizations for this user.  User message will indicate bad credentials.", callerMember: nameof(Authenticate));
                    return new ReplyData() { Message = Translations.ViewModel_Login_InvalidCredentials, Result = false };
                }

                foreach (var org in organizations)
                {
                    _logger.Information($"{GetType()} user is member of org {org.Id} {org.Name} ", callerMember: nameof(Authenticate));
                }

                // Step 5: Get previously stored organization(s) and delete
                _logger.Debug($"AccountBusinessModel about to DELETE LOCAL STORAGE organizations:", callerMember: nameof(Authenticate));
                // Every cached organization except the Default one is fetched and deleted, then
                // the fetched list is inserted. The Default row therefore survives each sign-in.
                // An exception after the delete leaves the cache without the old rows and returns
                // the generic error.
                var existingOrganizations = await _dalManager
                    .GetAsync<Models.Organization>(e => e.Id != Models.Organization.Default.Id);
                await _dalManager.DeleteAsync(existingOrganizations);

                // Step 6: Cache user and organization in local storage
                _logger.Debug($"Authenticate about to INSERT LOCAL STORAGE organizations:", callerMember: nameof(Authenticate));
                await _dalManager.InsertAsync(organizations);

                // Step 7: Set to first organization
                _logger.Debug($"Authenticate about to SET default organization id FROM {ApplicationConstants.SelectedOrganizationId} to {Models.Organization.Default.Id} ", callerMember: nameof(Authenticate));
                // The selection becomes the Default organization's id, the same id the delete
                // above excludes.
                ApplicationConstants.SelectedOrganizationId = Models.Organization.Default.Id;

                ApplicationConstants.UserName = username;   // store in memory
                // Broadcasts the signed-in user with an empty second value and true. SignOut sends
                // the matching message with empty values and false.
                _messenger.Send(new UserAccountInfoReceivedMessage(username, string.Empty, true));
                return new ReplyData() { Result = true };
            }
            catch (Exception e)
            {
                _logger.Exception("AccountBusinessModel : Authentcate Error ", e, GetType(), nameof(Authenticate));
                return new ReplyData() { Result = false, Message = Translations.GenericErrorMessage };
            }
        }

        /// <summary>
        /// Nothing awaits this async void method, so the outer try/catch is what keeps its
        /// exceptions from escaping. With an authentication token and a non-empty new token, a
        /// different non-empty previous token is unregistered first. For example, previous "A" and
        /// new "B" unregisters A, then registers B. Previous "A" and new "A" only registers A
        /// again.
        /// </summary>
        private async void OnRegistrationTokenReceived(
            object sender, RemoteNotificationTokenReceivedMessage msg)
        {
            try
            {
            _logger.Information(
                $"{GetType()} got token={msg.NewToken ?? string.Empty} previous token={msg.PreviousToken ?? string.Empty}", 
                callerMember: nameof(OnRegistrationTokenReceived));

            // Tokens are ignored while no authentication token is held. Because SignOut clears
            // that token, tokens arriving after sign-out are not sent to miteTo.
            if (string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                _logger.Information(
                    $"{GetType()} received a notification token but app is not logged into miteTo.", 
                    callerMember: nameof(OnRegistrationTokenReceived));
            }
            else if (string.IsNullOrEmpty(msg.NewToken))
            {
                _logger.Warning(
                    $"{GetType()} new token not set. Investigate why this has occurred?",
                    callerMember: nameof(OnRegistrationTokenReceived));
            }
            else
            {
                if (!string.IsNullOrEmpty(msg.PreviousToken)
                    && !msg.NewToken.Equals(msg.PreviousToken))
                {
                    _logger.Information(
                        $"{GetType()} notification token changed. Unregistering previous token={msg.PreviousToken}",
                        callerMember: nameof(OnRegistrationTokenReceived));
                    await UnregisterNotifications(msg.PreviousToken);
                }
                
                bool registered;
                // The server call is chosen by endpoint version. V2 also passes the notification
                // context. Any other enum value matches no case, so no registration is attempted.
                switch (_notificationService.RemoteNotificationContext.MitetoVersion)
                {
                    case MitetoEndpointVersion.V1:
                        _logger.Information(
                            $"{GetType()} about to invoke miteTo via AccountOperation.RegisterDevice V2 ({msg.NewToken})",
                            callerMember: nameof(OnRegistrationTokenReceived));
                        registered = await _accountOperation.RegisterDevice(msg.NewToken);
                        break;
                    case MitetoEndpointVersion.V2:
                        _logger.Information(
                            $"{GetType()} about to invoke miteTo via AccountOperation.RegisterDevice V2 ({msg.NewToken},{_notificationService.RemoteNotificationContext})",
                            callerMember: nameof(OnRegistrationTokenReceived));
                        registered = await _accountOperation.RegisterDevice(msg.NewToken, _notificationService.RemoteNotificationContext);
                        break;
                }
            }
            }
            catch (Exception e)
            {
                _logger.Exception("AccountBusinessModel : OnRegistrationTokenReceived Error ", e, GetType(), nameof(OnRegistrationTokenReceived));
            }

        }

        /// <summary>
        /// Returns the cached organizations without the Default row. An exception yields null,
        /// while an empty store yields an empty list, so callers can tell failure from absence.
        /// </summary>
        public async Task<System.Collections.Generic.List<Models.Organization>> GetOrganizations()
        {
            try
            {
                return await _dalManager.GetAsync<Models.Organization>(org => org.Id != Models.Organization.Default.Id);
            }
            catch (Exception e)
            {
                _logger.Exception("AccountBusinessModel : GetOrganizations Error ", e, GetType(), nameof(GetOrganizations));
            }

            return null;
        }

        /// <summary>
        /// Without connectivity this broadcasts NetworkConnectivityFailedMessage and returns
        /// normally instead of throwing, so the AccountMessage handler logs nothing in that case.
        /// </summary>
        public async Task Sync()
        {
            if (!_connectivity.IsConnected)
            {
                AppShell.AppCore.Messages.NetworkConnectivityFailedMessage errMsg =
                    new AppShell.AppCore.Messages.NetworkConnectivityFailedMessage()
                    {
                        Message = "AccountBusinessModel Sync Error"
                    };
                _messenger.Send<AppShell.AppCore.Messages.NetworkConnectivityFailedMessage>(errMsg);
                return;
            }

            // A missing token, or one equal to Guid.Empty's string form, also skips the sync
            // without any message.
            if (!_connectivity.IsConnected
                || string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken)
                || ApplicationConstants.AuthenticationToken == Guid.Empty.ToString()) return;
            // Only a full sync is requested from the DAL here.
            await _dalManager.Sync(SyncType.Full);
        }

        /// <summary>
        /// A null token skips the server call, and so does an endpoint version other than V1 or V2;
        /// the success flag then stays false. The notification service's UnregisterAsync is called
        /// whatever happened to the server call.
        /// </summary>
        private async Task UnregisterNotifications(string notificationTokenToUnregister)
        {
            var mitetoNetworkCallSucceeded = false;
            if (notificationTokenToUnregister != null)
                switch (_notificationService.RemoteNotificationContext.MitetoVersion)
                {
                    case MitetoEndpointVersion.V1:
                        mitetoNetworkCallSucceeded = await _accountOperation.UnRegisterDevice(notificationTokenToUnregister);
                        break;
                    case MitetoEndpointVersion.V2:
                        mitetoNetworkCallSucceeded = await _accountOperation.UnRegisterDevice(notificationTokenToUnregister, _notificationService.RemoteNotificationContext);
                        break;
                }

            // A failed or skipped server call is neither logged nor thrown; only success is
            // recorded.
            if (mitetoNetworkCallSucceeded)
            {
                _logger.Information($"{GetType()} unregistered notificatoin token {notificationTokenToUnregister} from miteTo.", callerMember: nameof(UnregisterNotifications));
            }

            // Ask notification service to remove it's current token value
            await _notificationService.UnregisterAsync();
        }

        /// <summary>
        /// The current registration token is read before anything is cleared, so the server is
        /// asked to drop the token the device actually holds. Always returns true when it
        /// completes; exceptions propagate to the caller, and Logout catches them.
        /// </summary>
        public async Task<bool> SignOut()
        {
            var currentNotificationRegistrationToken = _notificationService.CurrentRegistrationToken;

            _logger.Information(
                $"{GetType()} Signout in process.  Unregistering for notifications using token {currentNotificationRegistrationToken}",
                callerMember: nameof(SignOut));
            await UnregisterNotifications(currentNotificationRegistrationToken);

            // remove notification token
            _notificationService.CurrentRegistrationToken = string.Empty;
            
            _logger.Information($"{GetType()} about to clear the miteTo authentication token", callerMember: nameof(SignOut));
            ApplicationConstants.AuthenticationToken = null;
            // The authentication token is cleared before this call, so the guard in Sync skips any
            // later sync request until the next sign-in sets a token.
            _syncService.RemoveSync();

            ApplicationConstants.UserName = string.Empty;
            ApplicationConstants.SelectedOrganizationName = string.Empty;
            ApplicationConstants.SelectedOrganizationId = string.Empty;
            // Listeners receive an empty user with false, mirroring the true message sent by
            // Authenticate.
            this._messenger.Send(new UserAccountInfoReceivedMessage(string.Empty, string.Empty, false));
            return true;
        }

        private void Logout()
        {
            // This runs on a background task so the messenger handler returns at once. Callers
            // cannot await the sign-out, and errors inside are logged here.
            Task.Run(async () =>
            {
                // The null-conditional operator means a missing progress dialog service or dialog
                // simply skips the spinner steps below.
                IProgressDialogViewModel progressDialog = ServiceLocator.Current.GetInstance<IProgressDialogService>()?.GetProgressDialog(ProgressMeterType.Spinner);

                IDialogService dialogService = ServiceLocator.Current.GetInstance<IDialogService>();

                try
                {
                //Cancel current popup and Wait for sync finsh
                if (progressDialog != null)
                {
                    await progressDialog.ShowDialog(Translations.DrawerMenuPage_SignOutMsg, String.Empty, false, null);
                }
                // Waiting first means the pending-items check below sees the state left by the
                // sync that was already running.
                await WaitToCompleteSync();
                var isItemPendingForSync = await CheckItemPendingForSync();
                if (progressDialog != null)
                {
                    await progressDialog.Cancel();
                }
                // With unsynced items the user is asked. Yes waits for sync again and signs out,
                // while No shows the sync warning and leaves the session signed in. With nothing
                // pending, sign-out happens without asking.
                if (isItemPendingForSync)
                {
                    // Display message to user informing unsynced data will be lost
                    await dialogService?.ShowMessage(Translations.ViewModel_Signout_Warning, ApplicationConstants.ApplicationName,
                        Translations.Text_Yes, Translations.Text_No, async (callback) =>
                        {
                            if (callback)
                            {
                                try
                                {
                                    // IsSyncing may have turned true again while the question was
                                    // shown, so the wait is repeated before SignOut.
                                    await WaitToCompleteSync();
                                    await SignOut();
                                }
                                catch (Exception ex)
                                {
                                    // Errors on the Yes path are logged here only, without the
                                    // generic error box that the outer catch shows.
                                    _logger.Exception("AccountBusinessModel : Logout Error ", ex, GetType(), nameof(Logout));
                                }
                            }
                            else
                            {
                                await dialogService?.ShowMessageBox(Translations.ViewModel_Sync_Warning,
                                    ApplicationConstants.ApplicationName);
                            }
                        });
                }
                else
                {
                   await SignOut();
                }
                }
                catch (Exception ex)
                {
                    // Any failure before the question cancels the spinner if one exists and shows
                    // the generic error message box.
                    _logger.Exception("AccountBusinessModel : Logout Error ", ex, GetType(), nameof(Logout));
                    if (progressDialog != null)
                    {
                        await progressDialog.Cancel();
                    }
                    if (dialogService != null)
                    {
                        await dialogService.ShowMessageBox(Translations.GenericErrorMessage, ApplicationConstants.ApplicationName);
                    }
                }
            });
        }

        /// <summary>
        /// Polls IsSyncing every 100 ms on a thread-pool task and has no timeout. If the flag
        /// clears 250 ms in, the check at about 300 ms sees false and the task completes.
        /// </summary>
        private Task WaitToCompleteSync()
        {
            return Task.Run(async () =>
            {
                while (IsSyncing)
                {
                    await Task.Delay(100);
                }
            });
        }
        
        /// <summary>
        /// Delegates to the DAL's IsSyncPending. Logout calls it after WaitToCompleteSync, so it
        /// reflects the state after the running sync.
        /// </summary>
        public async Task<bool> CheckItemPendingForSync()
        {
            return await _dalManager.IsSyncPending();
        }
    }
}
