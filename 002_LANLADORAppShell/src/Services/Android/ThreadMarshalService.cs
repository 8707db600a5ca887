/*
 * Runs an action on the UI thread of the activity given at construction.
 */
using System;
using Android.App;

namespace LANLADOR.AppShell.Services.Android
{
    public class ThreadMarshalService : IThreadMarshalService
    {
        private Activity _activity;

        public ThreadMarshalService(Activity activity)
        {
            _activity = activity;
        }
        public void RunOnUIThread(Action action)
        {
            // Activity.RunOnUiThread runs the action at once when already on the UI thread, and
            // otherwise queues it.
            _activity.RunOnUiThread(action);
        }
    }
}
