/*
 * Shows a modal alert dialog whose title and message come from the Title and Message properties.
 * Those properties are read only once, while the dialog is built, so they must be set before the
 * fragment is shown. Each of the two buttons dismisses the fragment first and then raises
 * Confirmed or Cancelled, so handlers run after the dialog has closed. Subscribing to either event
 * is optional.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Models;

namespace Gemini.Fragments.DialogFragments
{
    public class CancelOrConfirmDialogFragment : BaseDialogFragment
    {
        protected TextView _message;
        protected Button _confirmButton;
        protected Button _cancelButton;
        protected ProjectManager _projectManager;

        /// <summary>
        /// Passed to the builder once in OnCreateDialog; later changes do not update a dialog that
        /// is already showing.
        /// </summary>
        public string Title { get; set; }
        public string Message { get; set; }

        //  ReSharper disable once InconsistentNaming
        public event ConfirmOrCancelEventHandler Cancelled;
        //  ReSharper disable once InconsistentNaming
        public event ConfirmOrCancelEventHandler Confirmed;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // instantiate an AlertDialog.Builder with its constructor
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            // 1. Create the custom view that will be used
            builder.SetTitle(Title);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_dialog_cancel_or_confirm, null);
            builder.SetView(view);
            AlertDialog retVal = builder.Create();

            this.BindFields(view);
            return retVal;
        }

        private void BindFields(View view)
        {
            _message = view.FindViewById<TextView>(Resource.Id.cancel_or_confirm_dialog_message);
            // Copied into the inflated TextView once; a null Message leaves the text empty.
            _message.Text = Message;

            _confirmButton = view.FindViewById<Button>(Resource.Id.cancel_or_confirm_dialog_confirm_button);
            _confirmButton.Click += delegate
            {
                Dismiss();
                Confirmed?.Invoke();
            };

            _cancelButton = view.FindViewById<Button>(Resource.Id.cancel_or_confirm_dialog_cancel_button);
            _cancelButton.Click += delegate {
                Dismiss();
                Cancelled?.Invoke();
            };
        }

        /// <summary>
        /// Takes no arguments, so a subscriber tells the outcomes apart only by which event it
        /// handles.
        /// </summary>
        public delegate void ConfirmOrCancelEventHandler();
    }
}
