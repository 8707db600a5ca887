/*
 * Dialog that asks for an email address and requests a password reset for it. Text that does not
 * match Android's email pattern produces an error toast right away. A valid address shows the
 * spinner and passes the address and the resolved IGalaxyClient to the view model. The view
 * model's callback hides the spinner and, when no exception was reported, dismisses the dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Gemini.Activities;
using Gemini.Client;
using Gemini.Utilities;
using Gemini.ViewModels;
using System;

namespace Gemini.Fragments.DialogFragments
{
    public class NeedHelpDialogFragment : BaseDialogFragment
    {
        private View _view;
        private EditText _email;
        private Button _continue;
        private ProgressBar _spinner;

        private NeedHelpDialogViewModel _viewModel;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resources.GetString(Resource.String.need_help));
            _view = Activity.LayoutInflater.Inflate(Resource.Layout.need_help_dialog, null);
            builder.SetView(_view);
            var dialog = builder.Create();

            _viewModel = new NeedHelpDialogViewModel();

            _email = _view.FindViewById<EditText>(Resource.Id.editText_Email);
            _spinner = (ProgressBar)_view.FindViewById(Resource.Id.progress_spinner);
            _spinner.Visibility = ViewStates.Gone;

            _continue = _view.FindViewById<Button>(Resource.Id.btn_continue);
            _continue.Click += (sender, e) =>
            {
                // Hide keyboard after email has been entered
                HideKeyboard(_email);
                string sMessage = "";

                // Matches() needs the whole text to fit the email pattern, not just part of it.
                if (!Patterns.EmailAddress.Matcher(_email.Text).Matches())
                {
                    sMessage = Resources.GetString(Resource.String.email_is_invalid);
                }
                else
                {
                    Activity.RunOnUiThread(() => { _spinner.Visibility = ViewStates.Visible; });
                    IGalaxyClient client = GetService<IGalaxyClient>();

                    // A null exception in the callback means the reset request succeeded and
                    // selects the message with the address; any exception selects the failure
                    // message.
                    _viewModel.PerformPasswordReset(client, _email.Text, (exception) =>
                    {
                        sMessage = exception == null
                            ? string.Format(Resources.GetString(Resource.String.password_reset_email_was_sent_to),
                                _email.Text)
                            : string.Format(Resources.GetString(Resource.String.unable_to_reset_password));

                        // The UI work inside the callback is posted to the UI thread because the
                        // thread the callback runs on is not known here.
                        Activity.RunOnUiThread(
                            () =>
                            {
                                _spinner.Visibility = ViewStates.Gone;
                                if (exception == null)
                                    Dismiss();
                            });
                    });
                }

                Activity.RunOnUiThread(() => { Toast.MakeText(Activity, sMessage, ToastLength.Long).Show(); });
            };
            return dialog;
        }

        private void HideKeyboard(View view)
        {
            InputMethodManager manager =
                (InputMethodManager)(Activity.GetSystemService(Context.InputMethodService));
            // The manager is checked for null before it is used.
            if (manager != null)
                manager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}
