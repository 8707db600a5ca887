/*
 * Login dialog that reads an email and password, checks that both are filled, and hands them to
 * the account service's SignIn with success and failure callbacks. On success it either opens
 * organization selection or sets the first organization and asks the view model about an offline
 * copy. On failure it shows a message matched to the exception and resets the database to its
 * default. A visibility flag on the login view model is set while the dialog is started and
 * cleared when it is dismissed.
 */
using System;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Activities;
using Gemini.Exceptions;
using Gemini.Services;
using Gemini.ViewModels;

namespace Gemini.Fragments.DialogFragments
{
    public class LogInDialogFragment : BaseDialogFragment
    {

        private ProgressBar _spinner;
        private Button _loginButton;
        private EditText _email;
        private EditText _password;
        private View _view;
        private IAccountService _accountService;
        private IPreferencesService _preferencesService;
        private ILogger _logger;
        private ILoginViewModel _loginViewModel;
        private Activity _activity;
        private TextView _needHelp;

        /// <summary>
        /// Called from the base OnCreate, so these services are ready before OnCreateDialog.
        /// </summary>
        protected internal override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            _accountService = GetService<IAccountService>();
            _preferencesService = ServiceLocator.Current.GetInstance<IPreferencesService>();
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
            _loginViewModel = ServiceLocator.Current.GetInstance<ILoginViewModel>();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            _loginViewModel.LoginUiVisible = false;
            base.OnDismiss(dialog);
        }

        public override void OnStart()
        {
            base.OnStart();
            _loginViewModel.LoginUiVisible = true;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            _activity = Activity;

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resources.GetString(Resource.String.login_label_login));
            
            _view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_logon, null);
            builder.SetView(_view);
            Dialog dialog = builder.Create();

            _email = _view.FindViewById<EditText>(Resource.Id.username);
            _password = _view.FindViewById<EditText>(Resource.Id.password);
            _password.Typeface = _email.Typeface;
            _loginButton = _view.FindViewById<Button>(Resource.Id.loginButton);
            _spinner = (ProgressBar)_view.FindViewById(Resource.Id.progressBar);
            _spinner.Visibility = ViewStates.Gone;

            //Mem hack username and password
            if (Shared.GeminiEnvironment._loginID != null && Shared.GeminiEnvironment._passWord != null )
            {
                _email.Text = Shared.GeminiEnvironment._loginID;
                _password.Text = Shared.GeminiEnvironment._passWord;
                DoLogin();
                Dismiss();
                return dialog;
            }


            //Open keyboard automatically
            ShowKeyboard();

            _password.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    DoLogin();
                }
            };
            _loginButton.Click += (sender, e) => { DoLogin(); };
            _needHelp = _view.FindViewById<TextView>(Resource.Id.need_help);
            _needHelp.Click += (sender, e) => { new NeedHelpDialogFragment().Show(FragmentManager, "NeedHelp"); };
          
            return dialog;
        }

        protected internal void ShowKeyboard()
        {
            InputMethodManager service = (InputMethodManager)Activity.GetSystemService("input_method");
            if (service != null)
            {
                service.ShowSoftInput(this.View, ShowFlags.None);
            }
        }

        protected internal virtual void ShowError(string message)
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Activity, message, ToastLength.Long).Show());
        }

        /// <summary>
        /// Invoked by SignIn on success. UI changes go through RunOnUiThread so they run on the UI
        /// thread whatever thread calls back.
        /// </summary>
        protected internal virtual void OnLoginSuccess()
        {

            Activity.RunOnUiThread(() =>
            {
                _spinner.Visibility = ViewStates.Gone;
            });




            // Users with several organizations choose one in a separate activity. Otherwise the
            // first organization, if any, becomes current.
            if (_accountService.IsMultiOrganization)
            {
                var intent = new Intent(this.Activity, typeof(OrganizationSelectActivity));
                Activity.RunOnUiThread(() => Activity.StartActivity(intent));
            }
            else
            {
                _accountService.SetCurrentOrganization(_accountService.Organizations.FirstOrDefault());
                try
                {
                    _loginViewModel.PromptForOffLineCopy(
                        Activity,
                        _preferencesService.GetLastOrganization().Id,
                        _preferencesService.GetLastUserId(), 
                        null,
                        () => {
                            InformUserLogOut();
                        });
                }
                catch (Exception ex)
                {
                    // The failure is logged with the organization and user ids and then rethrown,
                    // so the Dismiss below is not reached.
                    _logger.Error("Error trying to set up the local database after logging in as organization {0} user {1} :{2}", _preferencesService.GetLastOrganization().Id, _preferencesService.GetLastUserId(), ex);
                    throw ex;
                }
            }
            Dismiss();
        }

        private void InformUserLogOut()
        {
            Toast.MakeText(_activity, Resource.String.log_out_information, ToastLength.Long).Show();
        }

        protected internal virtual void OnLoginFail(Exception ex)
        {
            // Maps the failure to one message: a WebException means a bad connection, and an
            // InvalidOperationException whose Source mentions GCM also closes the dialog. A
            // missing organization has its own message, and anything else, or a null exception,
            // means bad credentials.
            if (ex != null)
            {
                if (ex is WebException) { ShowError(GetString(Resource.String.login_bad_connection)); }
                else if (ex is InvalidOperationException && ex.Source.Contains("GCM")) { ShowError(GetString(Resource.String.errors_google_services_not_installed)); Dismiss(); }
                else if (ex is OrganizationNotFoundException) { ShowError(Resources.GetString(Resource.String.login_offline_organization_required)); }
                else { ShowError(GetString(Resource.String.login_bad_credentials)); }
            }
            else
            {
                ShowError(GetString(Resource.String.login_bad_credentials));
            }

            // The database is reset after every failure. If that also fails, the error is logged
            // and rethrown, and the spinner is not hidden.
            try { _loginViewModel.SetDatabaseToDefault(Activity.BaseContext); }
            catch (Exception dbException) 
            {
                _logger.Error("Fatal error trying to set database back to default {0}. App will be allowed to crash.", dbException);
                throw dbException;
            }

            Activity.RunOnUiThread(() => _spinner.Visibility = ViewStates.Gone);
        }

        /// <summary>
        /// The email is checked first, so with both fields empty only the missing-username error
        /// appears. Nothing is sent until both are filled.
        /// </summary>
        protected internal virtual void DoLogin()
        {
            string email = _email.Text;
            string password = _password.Text;

            HideKeyboard();

            if (string.IsNullOrEmpty(email))
            {
                ShowError(GetString(Resource.String.login_error_missing_username));
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                ShowError(GetString(Resource.String.login_error_missing_password));
                return;
            }

            LogInAndSetDatabase(email, password);
        }

        private void LogInAndSetDatabase(string email, string password)
        {
            // The spinner shown here is hidden again by OnLoginSuccess or OnLoginFail.
            _spinner.Visibility = ViewStates.Visible;
            _accountService.SignIn(email, password, this.OnLoginSuccess, this.OnLoginFail);
        }
    }
}
