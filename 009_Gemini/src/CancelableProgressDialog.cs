/*
 * Shows an indeterminate progress dialog that the user can leave only through a negative cancel
 * button. Both Show overloads build it through Create, which wires that button to set IsCancelled.
 */
using System;
using Android.App;
using Android.Content;
using Gemini;

namespace Gemini
{
    public class CancelableProgressDialog : ProgressDialog
    {
        /// <summary>
        /// Only the button wired in Create sets this, so it stays false when the callback overload
        /// of Show is used.
        /// </summary>
        public bool IsCancelled { get; private set; }

        private CancelableProgressDialog(Context context) : base(context) { }

        private static CancelableProgressDialog Create(Activity activity, string title, string message)
        {
            CancelableProgressDialog dialog = new CancelableProgressDialog(activity);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            // Back key and outside taps do not dismiss the dialog, leaving the cancel button as
            // the user's only exit.
            dialog.SetCancelable(false);
            dialog.Indeterminate = true;

            dialog.SetButton((int) DialogButtonType.Negative, activity.Resources.GetString(Resource.String.cancel_label), 
                (a, b) => {
                    dialog.IsCancelled = true;
                });
            
            return dialog;
        }

        public static CancelableProgressDialog Show(Activity activity, string title, string message, EventHandler<DialogClickEventArgs> cancelCallback)
        {
            CancelableProgressDialog dialog = CancelableProgressDialog.Create(activity, title, message);
            // Replaces the button set by Create, so pressing cancel calls cancelCallback with the
            // dialog as sender instead of setting IsCancelled.
            dialog.SetButton((int)DialogButtonType.Negative, activity.Resources.GetString(Resource.String.cancel_label),
                (a, b) => {
                    cancelCallback(dialog, b);
                });
            dialog.Show();
            return dialog;
        }

        public static CancelableProgressDialog Show(Activity activity, string title, string message)
        {
            CancelableProgressDialog dialog = CancelableProgressDialog.Create(activity, title, message);
            dialog.Show();
            return dialog;
        }
    }
}
