/*
 * Shows a single-button alert on the UI thread; its button is the negative button labelled with
 * the OK string resource, and tapping it runs actionOk when one is given.
 */
using System;
using Android.App;
using Android.Content;


namespace Gemini.Services
{
    public class OkDialogService : DialogService, IOkDialogService
    {
        public void ShowDialog(string title, string msg, Action actionOk)
        {
            // Reading Context also fills _activity, which the builder below uses.
            Activity currentActivity = this.Context as Activity;
            currentActivity.RunOnUiThread(() =>
            {
                AlertDialog alert = new AlertDialog.Builder(_activity)
                            .SetTitle(title)
                            .SetMessage(msg)
                        .SetNegativeButton(Resource.String.AlertDialogDefaultBtnOk,
                                           (s, e) => { actionOk?.Invoke(); })
                        .Create();
                alert.Show();

            });
        }
    }
}
