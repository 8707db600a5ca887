/*
 * Shows long Android toasts on the UI thread of an activity stored in a static field. Init must be
 * called first, because Notify and NotifyFail dereference that activity. Both show the message the
 * same way.
 */
using LANLADOR.AppShell.Services.Interfaces;
using Android.App;
using Android.OS;
using Android.Widget;

namespace LANLADOR.AppShell.Services.Android
{
    public class ToastNotificationService : IToastNotificationService
    {
        /// <summary>
        /// The field is static, so Init on any instance sets the activity for all instances.
        /// </summary>
        private static Activity _activity;

        public void Notify(string message)
        {
            _activity.RunOnUiThread(() =>
            {
                Toast.MakeText(_activity, message, ToastLength.Long).Show();
            });
        }

        public void Init(Activity activity)
        {
            _activity = activity;
        }

        public void NotifyFail(string message)
        {
            _activity.RunOnUiThread(() =>
            {
                Toast.MakeText(_activity, message, ToastLength.Long).Show();
            });
        }
    }
}
