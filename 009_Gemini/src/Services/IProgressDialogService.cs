/*
 * Dialog service that shows a loading indicator, can update its message while shown, reports
 * whether it is showing, and dismisses it.
 */
using Android.Content;
using Android.Widget;

namespace Gemini.Services
{
    public interface IProgressDialogService:IDialogService
    {
        bool IsShowing();
        void Dismiss();
        void ShowLoading(string message, string title=null);
        void UpdateMessage(string message);
    }
}
