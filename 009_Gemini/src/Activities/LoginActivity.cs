using Android.App;
using Android.OS;
using Gemini.Fragments.DialogFragments;

namespace Gemini.Activities
{
    /// <summary>
    /// The sign-in screen: it shows the log-in dialog, which signs the user in and hands on to the
    /// organization choice; the login view model closes the screen once the database is chosen.
    /// </summary>
    [Activity(Label = "Log In", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginActivity : BaseFragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _titleText.Text = Resources.GetString(Resource.String.login_label_login);

            // After a recreation the fragment manager restores the dialog itself.
            if (savedInstanceState == null)
            {
                new LogInDialogFragment().Show(FragmentManager, "LogIn");
            }
        }

        /// <summary>
        /// Back on the sign-in dialog cancels it: the sign-in is over, so this screen closes with it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            var logIn = FragmentManager.FindFragmentByTag("LogIn") as DialogFragment;
            if (logIn?.Dialog != null)
            {
                logIn.Dialog.CancelEvent -= OnLogInCancelled;
                logIn.Dialog.CancelEvent += OnLogInCancelled;
            }
        }

        private void OnLogInCancelled(object sender, System.EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Back from the screens the sign-in opened (the organization choice), the sign-in is over
        /// once its dialog is gone, so this screen closes too.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            if (!_turboLoginViewModel.LoginUiVisible)
            {
                Finish();
            }
        }

        public void CloseLoginPage()
        {
            RunOnUiThread(Finish);
        }
    }
}
