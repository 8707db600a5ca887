/*
 * Shows a fixed-title dialog that asks the user to confirm a software update. Only the confirm
 * button raises Confirmed. The cancel button just closes the dialog, so callers get no signal when
 * the user declines.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Gemini.Fragments.DialogFragments
{
    public class ConfirmSoftwareUpdatesDialogFragment : BaseDialogFragment
    {
        //  ReSharper disable once InconsistentNaming
        public event CheckForUpdatesEventHandler Confirmed;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // instantiate an AlertDialog.Builder with its constructor
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            // 1. Create the custom view that will be used
            builder.SetTitle(Resources.GetString(Resource.String.txtSoftwareUpdate));
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_dialog_software_updates, null);
            builder.SetView(view);
            Dialog retVal = builder.Create();
            // The buttons come from the custom layout rather than from the builder, so their
            // handlers are wired here by hand.
            var confirmButton = view.FindViewById<Button>(Resource.Id.software_updates_confirmation_dialog_confirm_button);
            confirmButton.Click += (sender, e) =>
            {
                // The handler captures the built Dialog and dismisses it directly before raising
                // Confirmed; the event is null-checked, so no subscriber is required.
                retVal.Dismiss();
                Confirmed?.Invoke();
            };
            var cancelButton = view.FindViewById<Button>(Resource.Id.software_updates_confirmation_dialog_cancel_button);
            cancelButton.Click += (sender, e) =>
            {
                retVal.Dismiss();
            };
            return retVal;
        }

        public delegate void CheckForUpdatesEventHandler();
    }
}
