/*
 * Drives a popup progress-meter dialog for the shared progress dialog view model base. Each
 * ShowDialog overload builds a fresh ProgressMeterDialog and stores it in _dialog. It then sets
 * the title and cancel settings through properties that forward to the dialog, binds the dialog to
 * this object and pushes it as a popup on the main page. ApplyProgress and Reset forward to that
 * dialog on the main thread, and Cancel removes the popup and clears _dialogRunning. Because the
 * forwarding properties read and write _dialog directly, ShowDialog must run before any of them is
 * used.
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
    public class ProgressDialogMeterViewModel : ProgressDialogViewModel
    {
        /// <summary>
        /// Null until the first ShowDialog, replaced by each later call, and still kept after
        /// Cancel.
        /// </summary>
        private ProgressMeterDialog _dialog;

        /// <summary>
        /// This override and the others below have no backing field, so using one while _dialog is
        /// null throws a NullReferenceException.
        /// </summary>
        public override string WindowTitle { get => _dialog.Title; set => _dialog.Title = value; }

        public override string ProgressMessageLeft { get => _dialog.ProgressMeter.MessageLeft; set => _dialog.ProgressMeter.MessageLeft = value; }

        public override string ProgressMessageRight { get => _dialog.ProgressMeter.MessageRight; set => _dialog.ProgressMeter.MessageRight = value; }

        public override string ProgressMessageAbove { get => _dialog.ProgressMeter.MessageAbove; set => _dialog.ProgressMeter.MessageAbove = value; }

        public override string ProgressMessageBelow { get => _dialog.ProgressMeter.MessageBelow; set => _dialog.ProgressMeter.MessageBelow = value; }

        public override bool ShowPercentComplete { get => _dialog.ProgressMeter.ShowPercentComplete; set => _dialog.ProgressMeter.ShowPercentComplete = value; }

        public override int ProgressMax { get => _dialog.ProgressMeter.ProgressMax; set => _dialog.ProgressMeter.ProgressMax = value; }



        public ProgressDialogMeterViewModel(IThreadHelperService threadHelper,
                                     ILogger logger,
                                     INavigationService navigationService,
                                     Action onCancel = null )
                                     :base(threadHelper, logger, navigationService, onCancel) {}

        public override async Task ShowDialog(string title, string message, bool showCancelButton = false, Action cancelAction = null)
        {
            // Runs while _dialogRunning still reflects any earlier dialog, before the flag is set
            // for this one.
            HandleDialogRunning();
            _dialogRunning = true;

            // The dialog must exist before the next assignments, because WindowTitle writes
            // straight into _dialog.Title.
            _dialog = new ProgressMeterDialog(message, this, cancelAction);
            WindowTitle = title;
            CancelAction = cancelAction;
            ShowCancelButton = showCancelButton;
            _dialog.BindingContext = this;

            try
            {
                // On the main thread the push is awaited. Otherwise it is handed to
                // RunOnMainThread, and ShowDialog continues without waiting for it.
                if (_threadHelper.IsOnMainThread())
                    await Application.Current.MainPage.Navigation.PushPopupAsync(_dialog);
                else
                    _threadHelper.RunOnMainThread(() => Application.Current.MainPage.Navigation.PushPopupAsync(_dialog));
            }
            catch (Exception e)
            {
                Logger.Exception("Navigation error", e, null, "ShowDialog");
                // The error is logged with a null type argument and rethrown, and _dialogRunning
                // stays true.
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

            // The meter's messages, percent flag and maximum go to the dialog's constructor, and
            // cancelAction reaches only the CancelAction property.
            _dialog = new ProgressMeterDialog(this, showPercentComplete, messageLeft, messageRight, messageAbove, messageBelow, progressMax);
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
                Logger.Exception("Navigation error", e, null, "ShowDialog");
                throw e;
            }
        }

        /// <summary>
        /// Throws if no ShowDialog has created a dialog yet. Otherwise the increment is forwarded
        /// unchanged to the dialog on the main thread.
        /// </summary>
        public override void ApplyProgress(int progressIncrement)
        {
            if (_dialog == null)
                throw new Exception("Dialog not initilalized.  Call the Activate method.");

            _threadHelper.RunOnMainThread(() => { _dialog.ApplyProgress(progressIncrement); });
        }

        public override void Reset()
        {
            // Does nothing when no dialog has been shown yet.
            if (_dialog != null)
                _threadHelper.RunOnMainThread(() => { _dialog.ResetProgressMeter(); });
        }

        public override async Task Cancel()
        {
            // No _dialogRunning check guards this method, so the removal of _dialog is attempted
            // on every call.
            if (_threadHelper.IsOnMainThread())
                await Application.Current.MainPage.Navigation.RemovePopupPageAsync(_dialog);
            else
                _threadHelper.RunOnMainThread(async () => await Application.Current.MainPage.Navigation.RemovePopupPageAsync(_dialog));

            _dialogRunning = false;
        }
    }
}
