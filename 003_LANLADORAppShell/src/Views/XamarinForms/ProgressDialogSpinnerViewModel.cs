/*
 * Drives a popup spinner dialog for the shared progress dialog view model base, using a
 * ProgressSpinnerDialog held in _dialog. A ShowDialog overload creates the dialog and sets the
 * title and cancel settings through properties that forward to it. It then binds the dialog to
 * this object and pushes it as a popup. ApplyProgress and Reset forward to the dialog on the main
 * thread. Cancel removes the popup only while _dialogRunning is true and then clears the flag.
 * Errors while showing are logged with this object's runtime type and rethrown.
 */
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Dialogs;
using LANLADOR.AppShell.Views.XamarinForms.Dialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public class ProgressDialogSpinnerViewModel : ProgressDialogViewModel
    {
        /// <summary>
        /// Null until the first ShowDialog and replaced by each later one. Every property override
        /// below dereferences it, so they throw NullReferenceException before then.
        /// </summary>
        private ProgressSpinnerDialog _dialog;

        public override string WindowTitle { get => _dialog.Title; set => _dialog.Title = value; }

        public override string ProgressMessageLeft { get => _dialog.ProgressMeter.MessageLeft; set => _dialog.ProgressMeter.MessageLeft = value; }

        public override string ProgressMessageRight { get => _dialog.ProgressMeter.MessageRight; set => _dialog.ProgressMeter.MessageRight = value; }

        public override string ProgressMessageAbove { get => _dialog.ProgressMeter.MessageAbove; set => _dialog.ProgressMeter.MessageAbove = value; }

        public override string ProgressMessageBelow { get => _dialog.ProgressMeter.MessageBelow; set => _dialog.ProgressMeter.MessageBelow = value; }

        public override bool ShowPercentComplete { get => _dialog.ProgressMeter.ShowPercentComplete; set => _dialog.ProgressMeter.ShowPercentComplete = value; }

        public override int ProgressMax { get => _dialog.ProgressMeter.ProgressMax; set => _dialog.ProgressMeter.ProgressMax = value; }



        /// <summary>
        /// onCancel goes straight to the base constructor, and nothing in this class reads it.
        /// </summary>
        public ProgressDialogSpinnerViewModel(IThreadHelperService threadHelper,
                                     ILogger logger,
                                     INavigationService navigationService,
                                     Action onCancel = null)
                                     : base(threadHelper, logger, navigationService, onCancel) { }

        public override async Task ShowDialog(string title, string message, bool showCancelButton = false, Action cancelAction = null)
        {
            // Checked before _dialogRunning is set, so it still sees the state left by any earlier
            // dialog.
            HandleDialogRunning();
            _dialogRunning = true;

            // Created first because WindowTitle, set next, writes to _dialog.Title.
            _dialog = new ProgressSpinnerDialog(message, this, cancelAction);
            WindowTitle = title;
            CancelAction = cancelAction;
            ShowCancelButton = showCancelButton;
            _dialog.BindingContext = this;

            try
            {
                // Only this branch awaits the push. Off the main thread the push is passed to
                // RunOnMainThread, and execution continues without waiting.
                if (_threadHelper.IsOnMainThread())
                   await Application.Current.MainPage.Navigation.PushPopupAsync(_dialog);
                else
                    _threadHelper.RunOnMainThread(() => Application.Current.MainPage.Navigation.PushPopupAsync(_dialog));

                // Runs on the calling thread right after the push, even when the push was handed
                // to the main thread. It applies an increment of 0 directly, and a failure here is
                // logged and rethrown like a navigation error.
                _dialog.ApplyProgress(0);
            }
            catch (Exception e)
            {
                // GetType() records the concrete class in the log entry. The exception is
                // rethrown, and _dialogRunning stays true.
                Logger.Exception("Navigation error", e, GetType(), "ShowDialog");
                throw e;
            }
        }

        public override async Task ShowDialog(bool showPercentComplete = true,
                                                string title = "",
                                                string messageLeft = "",
                                                string messageRight = "",
                                                string messageAbove = "",
                                                string messageBelow = "",
                                                bool showCancelButton = false,
                                                Action cancelAction = null,
                                                int progressMax = 100)
        {
            HandleDialogRunning();
            _dialogRunning = true;

            // This overload passes the messages, percent flag and maximum to the dialog's
            // constructor, and unlike the other overload it does not call ApplyProgress(0) after
            // pushing.
            _dialog = new ProgressSpinnerDialog(this, showPercentComplete, messageLeft, messageRight, messageAbove, messageBelow, progressMax);
            WindowTitle = title;
            CancelAction = cancelAction;
            ShowCancelButton = showCancelButton;
            _dialog.BindingContext = this;

            try
            {
                if (_threadHelper.IsOnMainThread())
                    await Application.Current.MainPage.Navigation.PushPopupAsync(_dialog);
                else
                    _threadHelper.RunOnMainThread(() => Application.Current.MainPage.Navigation.PushPopupAsync(_dialog));
            }
            catch (Exception e)
            {
                Logger.Exception("Navigation error", e, GetType(), "ShowDialog");
                throw e;
            }
        }

        /// <summary>
        /// Throws a plain Exception if no dialog was ever shown. Otherwise the increment is
        /// forwarded unchanged on the main thread, even after Cancel, since _dialog is kept.
        /// </summary>
        public override void ApplyProgress(int progressIncrement)
        {
            if (_dialog == null)
                throw new Exception("Dialog not initilalized.  Call the Activate method.");

            _threadHelper.RunOnMainThread(() =>  _dialog.ApplyProgress(progressIncrement));
        }

        public override void Reset()
        {
            // Skipped without error when no dialog exists.
            if (_dialog != null)
                _threadHelper.RunOnMainThread(() =>  _dialog.ResetProgressMeter());
        }

        public override async Task Cancel()
        {
            // Off the main thread the removal is only queued, so _dialogRunning is cleared before
            // the popup is actually gone. A dialog already cancelled is not removed twice.
            if (!_dialogRunning)
                return;
            if (_threadHelper.IsOnMainThread())
                await Application.Current.MainPage.Navigation.RemovePopupPageAsync(_dialog);
            else
                _threadHelper.RunOnMainThread(async () => await Application.Current.MainPage.Navigation.RemovePopupPageAsync(_dialog));

            _dialogRunning = false;
        }
    }
}
