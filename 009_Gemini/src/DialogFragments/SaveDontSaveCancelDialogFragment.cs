/*
 * Shows a three-button dialog whose title and message come from the Title and Message properties,
 * which must be set before the dialog is created. OnCreateDialog builds an AlertDialog around an
 * inflated layout and then wires the message and buttons through BindFields. Each button dismisses
 * the dialog and then raises its own event (Saved, DontSave or Cancelled). With no subscriber, a
 * press only closes the dialog.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Fragments.DialogFragments;

namespace Gemini.DialogFragments
{
    public class SaveDontSaveCancelDialogFragment : BaseDialogFragment
    {
        #region Members
        protected TextView _message;
        protected Button _saveButton;
        protected Button _dontSaveButton;
        protected Button _cancelButton;
        #endregion

		#region Events & Delegates

		public delegate void ConfirmOrCancelEventHandler();

		public event ConfirmOrCancelEventHandler Saved;
		public event ConfirmOrCancelEventHandler DontSave;
		public event ConfirmOrCancelEventHandler Cancelled;
		#endregion

		#region Public Properties
		public string Title { get; set; }
		public string Message { get; set; }
        #endregion

        #region View Events
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle(this.Title);

            var customView = this.Activity.LayoutInflater.Inflate(Resource.Layout.save_dont_save_cancel, null);
            builder.SetView(customView);

            var dialog = builder.Create();

            // BindFields works on customView, the same view the dialog holds, so it can run after
            // Create and still fill in the views that get shown.
            BindFields(customView);

            return dialog;
        }
        #endregion

        #region Private Methods

        private void BindFields(View view)
        {
            _message = view.FindViewById<TextView>(Resource.Id.txtMessage);
            // Message is read only once, here, so changing the property after the dialog is built
            // does not update the text.
            _message.Text = Message;

            _saveButton = view.FindViewById<Button>(Resource.Id.btnSave);
            _saveButton.Click += (sender, e) =>
            {
                Dismiss();
                Saved?.Invoke();
            };

            _dontSaveButton = view.FindViewById<Button>(Resource.Id.btnDontSave);
            _dontSaveButton.Click += (sender, e) =>
            {
                Dismiss();
                DontSave?.Invoke();
            };

            _cancelButton = view.FindViewById<Button>(Resource.Id.btnCancel);
            _cancelButton.Click += (sender, e) =>
            {
                Dismiss();
                Cancelled?.Invoke();
            };
        }
        #endregion
    }
}
