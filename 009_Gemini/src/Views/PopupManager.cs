/*
 * Shows a text-input dialog from a background thread and waits for its result. Dialog creation is
 * posted to the given SynchronizationContext, and the calling thread polls every 200 ms until the
 * dialog's dismiss listener clears a shared flag. The caller must not be running on the thread
 * behind MainThread, because the polling loop would block it and the posted dialog would never be
 * shown.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Application = Android.App.Application;

namespace Gemini.Views
{
    public static class PopupManager
    {
        public static string GatherThroughPopupOkCancel(string message, string title, string HintText, string DefaultText, SynchronizationContext MainThread, Context context)
        {
            bool dialogShown = true;
            string returnText = "";

            MainThread.Post(_ =>
            {
                var alert = new AlertDialog.Builder(context);
                alert.SetTitle(title);

                var input = new EditText(Application.Context)
                {
                    Hint = HintText
                };

                if (DefaultText != "")
                {
                    input.Text = DefaultText;
                }

                input.SetTextColor(Color.Black);
                input.SetHintTextColor(Color.Gray);
                alert.SetView(input);
                // The positive button stores the typed text and the negative button stores an
                // empty string. The dialog dismisses after either button, which ends the wait
                // below.
                alert.SetPositiveButton(context.GetString(Resource.String.search), (sender, args) => { returnText = input.Text; });
                alert.SetNegativeButton(context.GetString(Resource.String.cancel), (sender, args) => { returnText = ""; });
                alert.SetOnDismissListener(new OnDismissListener(() => { dialogShown = false; }));
                
                alert.Show();

            }, null);

            while (dialogShown)
                Thread.Sleep(200);

            // Cancelling, or confirming an empty field, returns HintText rather than an empty
            // string.
            return returnText == "" ? HintText : returnText;
        }

        /// <summary>
        /// Adapts a managed Action to the Java dismiss-listener interface that SetOnDismissListener
        /// requires.
        /// </summary>
        private sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action action;

            public OnDismissListener(Action action)
            {
                this.action = action;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                action();
            }
        }
    }
}
