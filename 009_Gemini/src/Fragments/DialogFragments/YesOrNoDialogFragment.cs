/*
 * General confirmation dialog. Title and Message must be set before the dialog is created, because
 * they are read when it is built. Each button first dismisses the dialog and then invokes its
 * action, either YesAction or NoAction. An action left null only closes the dialog.
 */
using Android.Widget;
using Gemini.Services;
using Gemini.Utilities;
using System;

namespace Gemini.Fragments.DialogFragments
{
    public class YesOrNoDialogFragment : BaseDialogFragment
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Action NoAction;
        public Action YesAction;
        public delegate void ConfirmOrCancelEventHandler();

        protected TextView _message;
        protected Button _yesButton;
        protected Button _noButton;
        protected ProjectManager _projectManager;

        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Title);
            Android.Views.View view = Activity.LayoutInflater.Inflate(Resource.Layout.yes_or_no_dialog_layout, null);
            builder.SetView(view);
            var dialog = builder.Create();
            // Binding happens after the dialog is built, using the view that was already inflated
            // and set on the builder.
            BindFields(view);

            return dialog;
        }

        private void BindFields(Android.Views.View view)
        {
            _message = view.FindViewById<TextView>(Resource.Id.textView_message);
            _message.Text = Message;

            _yesButton = view.FindViewById<Button>(Resource.Id.button_Yes);
            _yesButton.Click += (sender, e) =>
            {
                // The dialog is already dismissed when the action runs, so an action can open
                // another dialog without this one still showing.
                Dismiss();
                YesAction?.Invoke();
            };

            _noButton = view.FindViewById<Button>(Resource.Id.button_No);
            _noButton.Click += (sender, e) =>
            {
                Dismiss();
                NoAction?.Invoke();
            };
        }
    }
}
