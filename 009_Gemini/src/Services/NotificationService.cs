/*
 * Receives GCM callbacks and turns push messages into user notifications once a sync has finished.
 * The constructor runs the Bootstrapper and logs the GCM sender id, and registration sends the
 * device's registration id to the Galaxy client. A message is handled only when the push
 * notification service is set to the GCM handler. Its project extras are captured, a one-shot
 * handler is attached to SyncAdapter.SyncStop, and an account sync is started, so the notification
 * is shown only when that sync stops.
 */
using System;
using LANLADOR.Foundation.Common;
using Android.App;
using Android.Content;
using Android.OS;
using Gcm.Client;
using Gemini.Client;
using Gemini.DependencyInjection;
using Gemini.Providers;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Services;

namespace Gemini.Services
{
    public class NotificationService : GcmServiceBase
    {
        public NotificationService() : base(GcmBroadcastReceiver.SenderIds)
        {
            System.Console.WriteLine($"BootstrapperDebug {GetType()}.NotificationService about to call BootStrapper.Run at {DateTime.Now}  [F]");
            // Runs on every construction of the service, ahead of the SimpleDI and ServiceLocator
            // lookups that the callbacks below make.
            new Bootstrapper().Run();
            System.Console.WriteLine("Registering for {0} GCM with id {1}", GalaxyEnvironment.GalaxyEndpoint, GcmBroadcastReceiver.SenderIds[0]);
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            System.Console.WriteLine("Registering device for GCM - registrationId: " + registrationId);
            var client = SimpleDI.Instance.Get<IGalaxyClient>();
            // The handler name is sent lower-cased, so NotificationHandler.GCM is passed as "gcm"
            // alongside the registration id.
            client.Register(registrationId, NotificationHandler.GCM.ToString().ToLower());
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            var notificationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPushNotificationService>();
            // Messages are dropped, with a log entry, when push handling is assigned to another
            // handler.
            if (notificationService.Handler != NotificationHandler.GCM)
            {
                Logger.GetLogger().Log("NotificationService.OnMessage() GCMService received a notification with wrong handler: {0}", notificationService.Handler);
                return;
            }

            System.Console.WriteLine("Received GCM push message");
            if (intent?.Extras != null)
            {
                var syncAdapter = SimpleDI.Instance.Get<SyncAdapter>();

                var projectUid = (string)intent.Extras.Get("projectUid");
                var projectName = (string)intent.Extras.Get("projectName");
                var projectAction = (string)intent.Extras.Get("projectAction");

                // Declared as null first so the lambda can refer to itself and detach from
                // SyncStop on its first call, which makes it one-shot.
                SyncAdapter.SynchEventHandler OnMessageReceivedSync = null;

                OnMessageReceivedSync = () =>
                {
                    try
                    {
                        syncAdapter.SyncStop -= OnMessageReceivedSync;
                        System.Console.WriteLine("Received GCM push message for project: {0}, uid: {1}", projectName, projectUid);
                        notificationService.ShowNotification(projectAction, projectUid, projectName);
                    }
                    catch (Exception e)
                    {
                        Logger.GetLogger().Log($"NotificationService.OnMessageReceivedSync() Error creating notification={e}");
                    }
                };
                // Attaching before Sync starts means a SyncStop raised during that call still
                // reaches the handler.
                try
                {
                    syncAdapter.SyncStop += OnMessageReceivedSync;
                    SimpleDI.Instance.Get<IAccountService>().Sync(false);
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Log($"Error during sync={e}");
                    return;
                }
            }
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
        }

        private static Int32 NOTIFICATION_ID = 1;
        private static PowerManager.WakeLock sWakeLock;
    }
}
