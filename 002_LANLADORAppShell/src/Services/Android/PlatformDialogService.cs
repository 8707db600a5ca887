/*
 * Shows Android AlertDialogs on the current activity context from IActiveContextService. Both
 * public methods build the dialog on a worker task and queue its display on the main thread with
 * Device.BeginInvokeOnMainThread. The dialogs cannot be cancelled by tapping outside or with Back,
 * so they close through their buttons.
 */
using LANLADOR.AppShell.Services.Interfaces;
using ServiceLocation = CommonServiceLocator.ServiceLocator;
using Android.App;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Services.Android
{
    public class PlatformDialogService : IPlatformDialogService
    {
        private IActiveContextService _contextService;

        public PlatformDialogService(IActiveContextService contextService)
        {
            _contextService = contextService;
        }

        public async Task<bool> ShowAlert(string title, string content, string okButton, Action callback)
        {
            bool retVal = false;
            // The result is true once the dialog is queued for display, not when its button is
            // pressed.
            retVal = await Task.Run(() =>
            {
                return this.Alert(title, content, okButton, callback);
            });
            return retVal;
        }

        public async Task<bool> ShowAlertConfirm(string title, string content, string confirmButton, string cancelButton, Action<bool> callback)
        {
            bool retVal = false;
            // Task.Run unwraps the Task<bool> from AlertConfirm, so this await lasts until a
            // button is pressed and yields true for confirm and false for cancel.
            retVal = await Task.Run(() =>
            {
                return this.AlertConfirm(title, content, confirmButton, cancelButton, callback);
            });
            return retVal;
        }

        private bool Alert(string title, string content, string okButton, Action callback)
        {
            try
            {
                var alert = new AlertDialog.Builder(_contextService.GetCurrentContext());
                alert.SetTitle(title);
                alert.SetMessage(content);
                // The single button is set as the negative button. The callback is optional here,
                // as in AlertConfirm.
                alert.SetNegativeButton(okButton, (sender, e) =>
                {
                    if (!object.Equals(callback, null))
                        callback();
                });
                // The try covers only building the dialog and queueing it; an exception thrown
                // while showing it on the main thread is not caught here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var dlg = alert.Show();
                    dlg.SetCanceledOnTouchOutside(false);
                    dlg.SetCancelable(false);
                });
                return true;
            }
            catch (Exception ex)
            {
                // Failures are written to the Android error log and reported as false.
                global::Android.Util.Log.Error("Alert Error: ", ex.ToString());
                return false;
            }
        }

        private Task<bool> AlertConfirm(string title, string content, string confirmButton, string cancelButton, Action<bool> callback)
        {
            try
            {
                // Ends with the button pressed (true: confirm); its awaiters go on off the main
                // looper, not inside the click handler.
                var pressed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var alert = new AlertDialog.Builder(_contextService.GetCurrentContext());
                alert.SetTitle(title);
                alert.SetMessage(content);
                // The callback runs before the task completes, so it sees the choice first.
                alert.SetPositiveButton(confirmButton, (sender, e) =>
                {
                    callback?.Invoke(true);
                    pressed.SetResult(true);
                });
                alert.SetNegativeButton(cancelButton, (sender, e) =>
                {
                    callback?.Invoke(false);
                    pressed.SetResult(false);
                });

                Device.BeginInvokeOnMainThread(() =>
                {
                    var dlg = alert.Show();
                    dlg.SetCanceledOnTouchOutside(false);
                    dlg.SetCancelable(false);
                });
                return pressed.Task;
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error("AlertConfirm Error: ", ex.ToString());
                // If the dialog cannot be built, the caller gets false at once, the same result as
                // a cancel.
                return Task.FromResult(false);
            }
        }
    }
}
