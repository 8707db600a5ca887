/*
 * Shows, updates and dismisses one Android progress dialog for the activity held by DialogService.
 * Every method locks on the instance and posts UI work through RunOnUiThread. Because _activity is
 * used directly, it must already be set, either by SetContext or by reading Context.
 */
using Android.Content;
using System.Threading;

namespace Gemini.Services
{
    public class ProgressDialogService : DialogService, IProgressDialogService
    {

        protected internal Android.App.ProgressDialog _progress;

        public virtual bool IsShowing()
        {
            lock (this)
            {
                return _progress != null;
            }
        }

        public virtual void ShowLoading(string message = "Loading", string title = null)
        {
            lock (this)
            {
                // Any earlier dialog is dismissed first, so only the newest one stays on screen.
                Dismiss();
                var evnt = new ManualResetEventSlim(false, 1);
                _activity.RunOnUiThread(() =>
                {
                    _progress = new Android.App.ProgressDialog(_activity);

                    _progress.SetCanceledOnTouchOutside(false);
                    _progress.SetMessage(message);

                    if (title != null)
                    {
                        _progress.SetTitle(title);
                    }
                    _progress.Show();

                    evnt.Set();
                });
                // Blocks the caller until the UI thread has shown the dialog or 500 ms have
                // passed, whichever comes first; the timeout keeps a busy UI thread from stalling
                // the caller indefinitely.
                evnt.Wait(500); //Should wait for dialog to display
            }
        }

        public virtual void UpdateMessage(string message)
        {
            lock (this)
            {
                if (_progress != null)
                {
                    _activity.RunOnUiThread(() =>
                    {
                        _progress.SetMessage(message);
                    });
                }
            }
        }

        public virtual void Dismiss()
        {
            lock (this)
            {
                _activity.RunOnUiThread(() =>
                {
                    if (_progress != null)
                    {
                        _progress.Dismiss();
                    }
                });
            }
        }
    }
}
