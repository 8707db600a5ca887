/*
 * Shows a native Android dialog with an editable text box and reports the user's choice through a
 * callback. Show moves the work to a background task. ShowAlert builds the dialog there and posts
 * only the Show call to the Xamarin.Forms main thread. The returned Task finishes once the dialog
 * has been posted, not when the user answers, so callers must wait for the callback.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.AppShell.Services.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Services.Android
{
    public class PopupDialogService : LANLADOR.AppShell.Services.Interfaces.IPopupDialogService
    {
        private IActiveContextService _contextService;

        public PopupDialogService(IActiveContextService contextService)
        {
            _contextService = contextService;
        }

        public Task Show(string title, string text, Action<bool, string> afterHideCallback)
        {
            return Show(title, text, "Ok", "Cancel", afterHideCallback);
        }

        public Task Show(string title, string text, string buttonConfirmText, String buttonCancelText, Action<bool, string> afterHideCallback)
        {

            // The task completes when ShowAlert returns, which happens before the dialog is even
            // displayed.
            return Task.Run(() =>
            {
                ShowAlert(title, text, buttonConfirmText, buttonCancelText, afterHideCallback);
            });
          
        }

        private void ShowAlert(string title, string text,
            string buttonConfirmText, String buttonCancelText, Action<bool, string> afterHideCallback)
        {
            try
            {
                var c = _contextService.GetCurrentContext();

                var alert = new AlertDialog.Builder(c);

                // The message text is put into an editable field, so the user can change it and
                // the edited text comes back in the callback.
                var edit = new EditText(c)
                {
                    Text = text
                };
                alert.SetView(edit);

                alert.SetTitle(title);
                alert.SetPositiveButton(buttonConfirmText, (senderAlert, args) =>
                {
                    // The callback receives true and the current field text when confirmed, and
                    // false with the same text when cancelled.
                    afterHideCallback(true, edit.Text);
                });

                alert.SetNegativeButton(buttonCancelText, (senderAlert, args) =>
                {
                    afterHideCallback(false, edit.Text);
                });


                // Displaying a dialog must happen on the UI thread, so only this part is
                // marshalled there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var dialog = alert.Show();
                    // Back-press and outside taps are disabled, so the only ways to close the
                    // dialog are the two buttons, each of which runs the callback.
                    dialog.SetCanceledOnTouchOutside(false);
                    dialog.SetCancelable(false);
                });
            }
            catch (Exception ex)
            {
                // Errors while building the dialog are only logged, and the callback is then never
                // invoked.
                Log.Error("ShowAlert Error: ", ex.ToString());
            }
        }
    }
}
