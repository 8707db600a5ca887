/*
 * Bridges Android's sync framework to the app. Each sync run publishes a SyncMessage on the
 * default MVVM Light messenger, and subscribers do the actual work.
 */
using System;
using LANLADOR.AppShell.AppCore.Messages;
using Android.Accounts;
using Android.Content;
using Android.OS;
using Android.Runtime;

using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Services.Android
{
    public class SyncAdapter : AbstractThreadedSyncAdapter
    {
        public SyncAdapter(Context context, bool autoInitialize) : base(context, autoInitialize)
        {
        }

        /// <summary>
        /// Android's threaded adapter calls this on a background thread, so SyncMessage subscribers
        /// run off the UI thread.
        /// </summary>
        public override void OnPerformSync(Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult)
        {
            try
            {
                var messenger = GalaSoft.MvvmLight.Messaging.Messenger.Default;
                messenger.Send(new SyncMessage());
            }
            catch (Exception)
            {
            }
        }
    }
}
