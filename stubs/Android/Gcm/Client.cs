// Stands in for the Gcm.Client library (Google Cloud Messaging): its receiver hands GCM's intents to the app's
// GcmServiceBase service, which handles each on a worker thread. There are no Google services on the host, so
// nothing registers and no registration id ever arrives; a message broadcast to the receiver reaches OnMessage.
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Gcm.Client
{
    public static class Constants
    {
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
    }

    /// <summary>Starts the app's GCM service with each intent it receives.</summary>
    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            context.StartService(new Intent(intent).SetClass(context, typeof(TService)));
        }
    }

    /// <summary>An intent service: the intents it is started with are handled one at a time, off the main thread.</summary>
    public abstract class GcmServiceBase : Service
    {
        private readonly object _handling = new object();

        /// <summary>The sender ids are what GCM registration would name; nothing registers here.</summary>
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            new Thread(() =>
            {
                lock (_handling)
                    HandleIntent(intent);
            }) { IsBackground = true, Name = "IntentService[" + GetType().Name + "]" }.Start();
            return StartCommandResult.NotSticky;
        }

        /// <summary>A message goes to OnMessage; registration callbacks never come here (nothing registers).</summary>
        private void HandleIntent(Intent intent)
        {
            if (intent.Action == Constants.INTENT_FROM_GCM_MESSAGE)
                OnMessage(this, intent);
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }
    }
}
