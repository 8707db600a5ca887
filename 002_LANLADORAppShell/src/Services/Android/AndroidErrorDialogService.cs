/*
 * Shows one modal error dialog at a time, with a title, a message and a single close button. The
 * volatile _isDisplayed flag turns further ShowDialog calls into no-ops until the close button is
 * pressed or Cancel is called; Cancel relies on ShowDialog having created _dialog first.
 */
using Android.App;
using Android.Content;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidErrorDialogService : Interfaces.IErrorDialogService
    {
        public IActiveContextService _contextService;
        private Dialog _dialog;
        private volatile bool _isDisplayed;

        public AndroidErrorDialogService(IActiveContextService contextService)
        {
            _contextService = contextService;
            _isDisplayed = false;
        }

        public void Cancel()
        {
            _dialog.Dismiss();
            _isDisplayed = false;
        }

        public void ShowDialog(string title, string message,string closeButtonText)
        {
            if(_isDisplayed)
            {
                return;
            }

            _isDisplayed = true;
            var builder = new AlertDialog.Builder(_contextService.GetCurrentContext());
            builder.SetMessage(message);
            builder.SetTitle(title);
            // The dialog is not cancelable, so the back key or an outside tap cannot dismiss it;
            // only the button or Cancel can, which keeps _isDisplayed accurate.
            builder.SetCancelable(false);
            builder.SetNegativeButton(closeButtonText, (sender, e) =>
            {
                _isDisplayed = false;
                //if we want this to show again , return here without setting dialog
                //for now we are assuming were going to quit this activity and dont
                //want it re-displayed
                return;
            });
            _dialog = builder.Create();
            _dialog.Show();
        }    
    }
}
