/*
 * Drives the sign-in screen: it checks that a username and password were entered, passes them to
 * the account business model's Authenticate, and on success navigates to the organization page.
 * Each attempt is wrapped by two commands. BeforeSignInCommand shows a spinner and disables the
 * button. AfterSignInCommand runs from a finally block, cancels the spinner and re-enables the
 * button. The two commands share the dialog view model through _progressDialogVm, so
 * BeforeSignInCommand must run first for the later Cancel calls to have a dialog to act on.
 * Missing input and rejected credentials are shown as toasts; exceptions are shown as a message
 * box.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage.Result;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class LoginViewModel : BaseViewModel, ILoginViewModel
    {
        private readonly IAccountBusinessModel _accountBusinessModel;
        private readonly IToastNotificationService _toastNotificationService;
        private IProgressDialogService _progressDialogService;
        /// <summary>
        /// Assigned only inside BeforeSignInCommand and never reset to null, so SignIn and
        /// AfterSignInCommand always act on the dialog obtained in the most recent attempt.
        /// </summary>
        private IProgressDialogViewModel _progressDialogVm;
        private readonly IDialogService _dialogService;

        public LoginViewModel(ILogger logger, INavigationService navigationService,
            IToastNotificationService toastNotificationService, IAccountBusinessModel accountBusinessModel,
            IProgressDialogService progressDialog, IDialogService dialogService) : base(logger, navigationService)
        {
            _toastNotificationService = toastNotificationService;
            _accountBusinessModel = accountBusinessModel;
            _progressDialogService = progressDialog;
            _dialogService = dialogService;

            SignInCommand = new Command(SignIn);


            // The lambda is async, so Execute returns at the first await. _progressDialogVm is
            // already assigned by then, but SignInButtonEnabled only turns false after ShowDialog
            // completes.
            BeforeSignInCommand = new Command(async () =>
            {
                if (progressDialog != null)
                {
                    _progressDialogVm =
                        _progressDialogService
                            ?.GetProgressDialog(ProgressMeterType.Spinner);

                    await _progressDialogVm.ShowDialog(null, Translations.Text_PleaseWait);
                    SignInButtonEnabled = false;
                }
            });

            // Guarded on _progressDialogVm, so if no dialog was ever obtained the button state is
            // left alone. Otherwise the button is re-enabled only after Cancel completes.
            AfterSignInCommand = new Command(async () =>
            {
                if (_progressDialogVm != null)
                {
                    await _progressDialogVm?.Cancel();
                    SignInButtonEnabled = true;
                }
            });

            ForgotPasswordCommand = new Command(ForgotPassword);

            // Goes back one page without authenticating, using the constructor's navigationService
            // argument directly.
            WorkOfflineCommand = new Command(() => { navigationService.GoBack(); });
        }

        private ICommand _forgotPasswordCommand;

        public ICommand ForgotPasswordCommand
        {
            get { return _forgotPasswordCommand; }
            set
            {
                if (Equals(_forgotPasswordCommand, value)) return;

                _forgotPasswordCommand = value;

                OnPropertyChanged(nameof(ForgotPasswordCommand));
            }
        }

        private ICommand _workOfflineCommand;

        public ICommand WorkOfflineCommand
        {
            get { return _workOfflineCommand; }
            set
            {
                if (Equals(_workOfflineCommand, value)) return;

                _workOfflineCommand = value;

                OnPropertyChanged(nameof(WorkOfflineCommand));
            }
        }

        private ICommand _signInCommand;

        public ICommand SignInCommand
        {
            get { return _signInCommand; }
            set
            {
                if (Equals(_signInCommand, value)) return;

                _signInCommand = value;

                OnPropertyChanged(nameof(SignInCommand));
            }
        }

        private ICommand _beforeSignInCommand;

        public ICommand BeforeSignInCommand
        {
            get { return _beforeSignInCommand; }
            set
            {
                if (Equals(_beforeSignInCommand, value)) return;

                _beforeSignInCommand = value;

                OnPropertyChanged(nameof(BeforeSignInCommand));
            }
        }

        private ICommand _afterSignInCommand;

        public ICommand AfterSignInCommand
        {
            get { return _afterSignInCommand; }
            set
            {
                if (Equals(_afterSignInCommand, value)) return;

                _afterSignInCommand = value;

                OnPropertyChanged(nameof(AfterSignInCommand));
            }
        }

        private string _username;

        public string Username
        {
            get { return _username; }
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and raises PropertyChanged.
                if (string.Equals(_username, value, StringComparison.Ordinal)) return;

                _username = value;

                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;

                _password = value;

                OnPropertyChanged(nameof(Password));
            }
        }

        private void ForgotPassword()
        {
            // Passes the current username as the single navigation parameter, with null replaced
            // by an empty string. An untouched field therefore sends "".
            NavigationService.NavigateTo(PageKey.ForgotPasswordPage, new object[] {Username ?? string.Empty}, true);
        }
        /// <summary>
        /// Starts true so the button works before the first attempt. In this class only the before
        /// and after sign-in commands change it.
        /// </summary>
        private Boolean _signInButtonEnabled = true;
        public bool SignInButtonEnabled
        {
            set
            {
                if (_signInButtonEnabled == value) return;

                _signInButtonEnabled = value;

                OnPropertyChanged(nameof(SignInButtonEnabled));
            }

            get { return _signInButtonEnabled; }
        }
        /// <summary>
        /// Runs as async void from SignInCommand, so exceptions are caught here. The finally block
        /// runs AfterSignInCommand on every exit, including the early returns for missing input or
        /// a rejected login.
        /// </summary>
        private async void SignIn()
        {
            try
            {
                BeforeSignInCommand?.Execute(null);
                // Only null or empty is rejected; a username made of spaces passes on to
                // Authenticate.
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                {
                    // The dialog is cancelled here; the second Cancel, by AfterSignInCommand in
                    // finally, finds it gone.
                    await _progressDialogVm.Cancel();
                    // Username is tested first, so when both fields are empty the toast asks for
                    // the username. With a username but no password, it asks for the password.
                    var message = string.IsNullOrEmpty(Username)
                        ? Translations.ViewModel_Login_UsernameRequired
                        : Translations.ViewModel_Login_PasswordRequired;
                    _toastNotificationService.Notify(message);
                    return;
                }
                ReplyData loginResult;
                loginResult = await _accountBusinessModel.Authenticate(Username, Password);

                // A reply whose Result is false is a rejected login, not an exception: its Message
                // is shown as a toast and the user stays on this page.
                if (!loginResult.Result)
                {
                    await _progressDialogVm.Cancel();
                    _toastNotificationService.Notify(loginResult.Message);
                    return;
                }

                // Reached only after a successful reply. The spinner stays up during navigation
                // until the finally block cancels it.
                await NavigationService.NavigateTo(PageKey.OrganizationPageUrl, true);
            }
            catch (Exception ex)
            {
                Logger.Exception("LoginViewModel: Singin ", ex);
                // The user sees a generic error box; the exception itself goes only to the log.
                await _dialogService.ShowMessageBox(Translations.PageErrorMessage,ApplicationConstants.ApplicationName);
            }
            finally
            {
                AfterSignInCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Nothing to load, so both lifecycle methods return an already completed task.
        /// </summary>
        public Task Initialize()
        {
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        ILogger IBaseViewModel.Logger => Logger;

        INavigationService IBaseViewModel.NavigationService => NavigationService;

        private string _loginErrorMessage;

        // ReSharper disable once UnusedMember.Global
        public string LoginErrorMessage
        {
            get { return _loginErrorMessage; }
            set
            {
                if (string.Equals(_loginErrorMessage, value, StringComparison.Ordinal)) return;
                _loginErrorMessage = value;
                OnPropertyChanged(nameof(LoginErrorMessage));
            }
        }
    }
}
