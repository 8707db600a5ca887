/*
 * Holds the login screen's state for the Android app shell and decides what happens to local data
 * after sign-in. Messenger messages only set the AutoLoginFailed and RegisterNotificationsFailed
 * flags, and the activity later calls HandleFailedAutoLogin or
 * HandleFailedRegisterForNotifications to act on them. After sign-in, PromptForOffLineCopy either
 * starts a sync directly, switches to the user's database, or asks whether offline data should be
 * copied into it, then closes the login activity it was given. LoginUiVisible guards against
 * opening the login activity twice, and _clearPassword decides whether RestoreCredentials blanks
 * the password or reloads the stored one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Activities;
using Gemini.Providers;
using Gemini.Services;
using Gemini.Shared;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;

namespace Gemini.ViewModels
{
    public class LoginViewModel : GeminiViewModelBase, ILoginViewModel, LANLADOR.AppShell.ViewModels.Interfaces.ILoginViewModel
    {
        private readonly IAccountService _accountService;
        private readonly ILogger _logger;
        private readonly IPreferencesService _prefService;
        private readonly IMessenger _messenger;
        /// <summary>
        /// Remembered from the last PromptForOffLineCopy call whose context was a LoginActivity;
        /// CloseLoginPage does nothing while it is null.
        /// </summary>
        private LoginActivity _loginActivity;
        private bool _autoLoginFailed;
        private bool _registerNotificationsFailed;
        private ICommand _beforeSignInCommand;
        private ICommand _afterSignInCommand;
        private bool _signInButtonEnabled = true;

        /// <summary>
        /// Set through HandleFailedAutoLoginFlag when an AutoLoginFailedGenericErrorMessage
        /// arrives, and read by HandleFailedAutoLogin.
        /// </summary>
        private bool AutoLoginFailed
        {
            get => _autoLoginFailed;
            set
            {
                if (_autoLoginFailed == value) { return; }

                _autoLoginFailed = value;
                OnPropertyChanged(nameof(AutoLoginFailed));
            }
        }

        /// <summary>
        /// Set when a RegisterForNotificationsFailedMessage arrives and cleared when
        /// HandleFailedRegisterForNotifications builds its alert, so each failure message yields
        /// one alert.
        /// </summary>
        private bool RegisterNotificationsFailed
        {
            get => _registerNotificationsFailed;
            set
            {
                if (_registerNotificationsFailed == value) { return; }

                _registerNotificationsFailed = value;
                OnPropertyChanged(nameof(RegisterNotificationsFailed));
            }
        }

        public LANLADOR.AppShell.Services.Interfaces.INavigationService NavigationService { get; }

        public ICommand BeforeSignInCommand
        {
            get => _beforeSignInCommand;
            set
            {
                if (Equals(_beforeSignInCommand, value)) { return; }

                _beforeSignInCommand = value;
                OnPropertyChanged(nameof(BeforeSignInCommand));
            }
        }

        public ICommand AfterSignInCommand
        {
            get => _afterSignInCommand;
            set
            {
                if (Equals(_afterSignInCommand, value)) { return; }

                _afterSignInCommand = value;
                OnPropertyChanged(nameof(AfterSignInCommand));
            }
        }

        public bool SignInButtonEnabled
        {
            get => _signInButtonEnabled;
            set
            {
                if (_signInButtonEnabled == value) { return; }

                _signInButtonEnabled = value;
                OnPropertyChanged(nameof(SignInButtonEnabled));
            }
        }

        public LoginViewModel(IMarshalService marshalService, IAccountService accountService, IPreferencesService prefService, ILogger logger)
        {
            _accountService = accountService;
            _logger = logger;
            _prefService = prefService;
            // The messenger comes from the service locator rather than the constructor; both
            // registrations only raise flags and leave the UI work to later calls that supply an
            // activity.
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _messenger.Register<AutoLoginFailedGenericErrorMessage>(this, msg =>
            {
                HandleFailedAutoLoginFlag();
            });
            _messenger.Register<RegisterForNotificationsFailedMessage>(this, msg =>
            {
                HandleFailedRegisterNotificationsFlag();
            });
        }

        /// <summary>
        /// Passes the organisation, user and copy flag to DatabaseHelper.GetDatabaseHelper and
        /// returns true in every case.
        /// </summary>
        public bool SetLocalDatabase(Context context, string orgid, string userId, bool copyOffLineData)
        {
            DatabaseHelper.GetDatabaseHelper(context, orgid, userId, copyOffLineData);
            return true;
        }

        /// <summary>
        /// Returns true in every case after DatabaseHelper.GetDatabaseHelperDefault.
        /// </summary>
        public bool SetDatabaseToDefault(Context context)
        {
            DatabaseHelper.GetDatabaseHelperDefault(context);
            return true;
        }

        /// <summary>
        /// Every path starts RunFullSyncPostSignIn on a pool thread without awaiting it, so
        /// postSyncAction runs before the sync has finished.
        /// </summary>
        public void PromptForOffLineCopy(Context context, string orgId, string userId, Action postSyncAction, Action postTapActionNone)
        {
            // Only a LoginActivity context is stored; any other context leaves an earlier stored
            // activity in place, and CloseLoginPage closes that one.
            if (context is LoginActivity)
            {
                _loginActivity = (context as LoginActivity);
            }

            // if userSpecificExists then just run sync
            if (DatabaseHelper.OffLineDataExists() == false)
            {
                // The database is not switched in this branch; only the sync and the callback run.
                CloseLoginPage();
                Task.Run(() => _accountService.RunFullSyncPostSignIn());
                postSyncAction?.Invoke();
                _logger.Debug($"{GetType()}.PromptForOffLineCopy already using user specific db.", null, "PromptForOffLineCopy");
            }
            else if (_prefService.GetCopyToMiteto() == false)
            {
                CloseLoginPage();
                // With copyOffLineData false, the user's database is used but the offline data is
                // not copied into it.
                SetLocalDatabase(context, orgId, userId, false);
                Task.Run(() => _accountService.RunFullSyncPostSignIn());
                postSyncAction?.Invoke();
                _logger.Debug($"{GetType()}.PromptForOffLineCopy offline database present but did NOT have data that needs to be synced with miteTo.", null, "PromptForOffLineCopy");
            }
            else
            {
                var alert = new AlertDialog.Builder(context);
                alert.SetTitle(context.Resources.GetText(Resource.String.offline_copy));
                // SetCancelable(false) keeps Back and outside taps from dismissing the dialog, so
                // it closes only through Yes or No.
                alert.SetMessage(context.Resources.GetText(Resource.String.offline_data_dialog_body)).SetCancelable(false);

                alert.SetPositiveButton(context.Resources.GetText(Resource.String.yes), (senderAlert, args) =>
                {
                    SetLocalDatabase(context, orgId, userId, true);
                    Task.Run(() => _accountService.RunFullSyncPostSignIn());
                    _prefService.UserCopiedOfflineData = true;
                    postSyncAction?.Invoke();
                    _logger.Debug($"{GetType()}.PromptForOffLineCopy user opted to copy offline data to miteTo.", null, "PromptForOffLineCopy");
                    // Unlike the two branches above, this path closes the login page last, after
                    // the database switch and the callback.
                    CloseLoginPage();
                });

                alert.SetNegativeButton(context.Resources.GetText(Resource.String.no), (senderAlert, args) =>
                {
                    // postTapActionNone runs only on this No path, and before the database switch.
                    postTapActionNone?.Invoke();
                    SetLocalDatabase(context, orgId, userId, false);
                    Task.Run(() => _accountService.RunFullSyncPostSignIn());
                    _prefService.UserCopiedOfflineData = false;
                    postSyncAction?.Invoke();
                    _logger.Debug("{0}PromptForOffLineCopy user opted NOT to copy offline data to miteTo.", GetType(), "PromptForOffLineCopy");
                    CloseLoginPage();
                });
                alert.Create().Show();
            }
        }

        private void CloseLoginPage()
        {
            // Does nothing when no LoginActivity was recorded, and LoginUiVisible is then left as
            // it was.
            if (_loginActivity != null)
            {
                LoginUiVisible = false;
                _loginActivity.CloseLoginPage();
            }
        }

        private bool _loginUiVisible;
        private bool _clearPassword = true;

        public bool LoginUiVisible
        {
            get => _loginUiVisible;
            set
            {
                if (_loginUiVisible == value) { return; }

                _loginUiVisible = value;
                OnPropertyChanged(nameof(LoginUiVisible));
            }
        }

        public void HandleFailedAutoLogin(Activity activity)
        {
            // automatic login failed, so show login page
            if (!AutoLoginFailed) { return; }

            // Makes the next RestoreCredentials fill the password from the account service instead
            // of blanking it; AutoLoginFailed stays set, so a later call reaches ShowLoginPage
            // again.
            _clearPassword = false;
            LoginErrorMessage = LANLADOR.AppShell.Kernel.AppCore.Resources.Translations.Automatic_Login_Failed;
            ShowLoginPage(activity);
        }

        public void ShowLoginPage(Context context)
        {
            // LoginUiVisible is set before the activity starts and cleared only by CloseLoginPage,
            // so a second call while the page is up only writes a debug entry.
            if (LoginUiVisible == false)
            {
                LoginUiVisible = true;
                context.StartActivity(typeof(LoginActivity));
            }
            else
            {
                _logger.Debug($"{GetType()} login page was marked as visible so not showing it again.", null, "ShowLoginPage");
            }

        }

        public void HandleFailedRegisterForNotifications(Activity activity)
        {
            if (RegisterNotificationsFailed)
            {
                // The flag is cleared before the dialog is built, so a second call without a new
                // failure message shows nothing.
                RegisterNotificationsFailed = false;
                var alert = new AlertDialog.Builder(activity);
                alert.SetTitle(activity.Resources.GetText(Resource.String.notifications_warning_title));
                alert.SetMessage(activity.Resources.GetText(Resource.String.notification_registration_failed_message)).SetCancelable(true);

                alert.SetPositiveButton(activity.Resources.GetText(Resource.String.ok), (senderAlert, args) =>
                {
                    return;
                });
                // Only showing the dialog is posted to the activity's UI thread; building it
                // happens on the calling thread.
                activity.RunOnUiThread(() =>
                {
                    alert.Create().Show();
                });
            }
        }

        public void HandleFailedAutoLoginFlag()
        {
            AutoLoginFailed = true;
        }

        public void HandleFailedRegisterNotificationsFlag()
        {
            RegisterNotificationsFailed = true;
        }

        public void RestoreCredentials()
        {
            // The last user id only fills an empty username, so a name already entered is kept.
            if (string.IsNullOrEmpty(Username))
            {
                Username = _prefService.GetLastUserId();
            }

            // _clearPassword is false only after HandleFailedAutoLogin; the stored password is
            // then restored once and the flag reset, so the next call blanks it again.
            if (_clearPassword)
            {
                Password = string.Empty;
            }
            else
            {
                Password = _accountService.GetPassword();
                _clearPassword = true;
            }
        }

        private ICommand _forgotPasswordCommand;

        public ICommand ForgotPasswordCommand
        {
            get => _forgotPasswordCommand;
            set
            {
                if (Equals(_forgotPasswordCommand, value)) { return; }

                _forgotPasswordCommand = value;
                OnPropertyChanged(nameof(ForgotPasswordCommand));
            }
        }

        private ICommand _workOfflineCommand;

        public ICommand WorkOfflineCommand
        {
            get => _workOfflineCommand;
            set
            {
                if (Equals(_workOfflineCommand, value)) { return; }

                _workOfflineCommand = value;
                OnPropertyChanged(nameof(WorkOfflineCommand));
            }
        }

        private ICommand _signInCommand;

        public ICommand SignInCommand
        {
            get => _signInCommand;
            set
            {
                if (Equals(_signInCommand, value)) { return; }

                _signInCommand = value;
                OnPropertyChanged(nameof(SignInCommand));
            }
        }

        private string _username;

        public string Username
        {
            get => _username;
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal)) { return; }

                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password;

        public string Password
        {
            get => _password;
            set
            {
                // Ordinal comparison means values that differ only in case count as a change and
                // raise a notification.
                if (string.Equals(_password, value, StringComparison.Ordinal)) { return; }

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private string _loginErrorMessage;

        public string LoginErrorMessage
        {
            get => _loginErrorMessage;
            set
            {
                if (string.Equals(_loginErrorMessage, value, StringComparison.Ordinal)) { return; }

                _loginErrorMessage = value;
                OnPropertyChanged(nameof(LoginErrorMessage));
            }
        }

        /// <summary>
        /// Exposes the injected logger under the app-shell interface.
        /// </summary>
        public LANLADOR.AppShell.Services.Interfaces.ILogger Logger => _logger;

        /// <summary>
        /// Both lifecycle hooks complete immediately; all setup happens in the constructor.
        /// </summary>
        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Task.CompletedTask;
        }
    }
}
