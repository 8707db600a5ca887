using System;
using LANLADOR.Foundation.Common;
using Android.App;
using CommonServiceLocator;
using Firebase.Messaging;
using Gemini.Shared.Extensions;
using Gemini.Shared.Services;
using Gemini.Shared;

namespace Gemini.Services
{
    /// <summary>
    /// Receives FCM data messages and shows a notification only once a sync finishes, so the
    /// project data is current.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class GeminiFirebaseService : FirebaseMessagingService
    {
        private const string TAG = nameof(GeminiFirebaseService);
        private readonly IPushNotificationService _pushNotificationService;

        public GeminiFirebaseService()
        {
            _pushNotificationService = ServiceLocator.Current.GetInstance<IPushNotificationService>();
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // Drops the message when another push handler is active, so it is not shown twice.
            if(_pushNotificationService.Handler != NotificationHandler.FCM)
            {
                Logger.GetLogger().Log($"{TAG}.OnMessageReceived() FCMService received a notification with wrong handler: {_pushNotificationService.Handler}");
                return;
            }

            Console.WriteLine("Received FCM push message");

            if(message.Data != null)
            {
                // Each data key missing from the payload gives whatever GetOrDefault returns, and
                // the message is still processed.
                var pushModel = new PushModel
                {
                    ProjectUid = message.Data.GetOrDefault("projectUid"),
                    ProjectName = message.Data.GetOrDefault("projectName"),
                    ProjectAction = message.Data.GetOrDefault("projectAction")
                };

                ProcessMessage(pushModel);
            }

            base.OnMessageReceived(message);
        }

        private void ProcessMessage(PushModel pushModel)
        {
            // We should do a .Sync() before trying to show a notification to make sure our local database or projects are up to date.
            var syncAdapter = ServiceLocator.Current.GetInstance<SyncAdapter>();
            try
            {
                // This is hopefully safe enough that other threads aren't trying to .Sync() for some other reason
                // for the duration of the program. We should look for a better solution in the future as certain
                // edge cases could yield bad results from this.
                SyncAdapter.SynchEventHandler onSyncStop = null;
                onSyncStop = () =>
                {
                    try
                    {
                        // The handler unsubscribes on its first run, so each push shows only one
                        // notification even if more syncs finish later.
                        syncAdapter.SyncStop -= onSyncStop;
                        Console.WriteLine("Received FCM push message for project: {0}, uid: {1}", pushModel.ProjectName, pushModel.ProjectUid);
                        _pushNotificationService.ShowNotification(pushModel.ProjectAction, pushModel.ProjectUid, pushModel.ProjectName);
                    }
                    catch(Exception exc)
                    {
                        Logger.GetLogger().Log($"{nameof(GeminiFirebaseService)}.{nameof(ProcessMessage)}() Error creating notification={exc}");
                    }
                };
                // Subscribed before Sync starts, so a sync that finishes at once still raises the
                // notification.
                syncAdapter.SyncStop += onSyncStop;

                // If the sync fails, SyncStop may never fire and the subscribed handler stays
                // attached, so no notification is shown.
                ServiceLocator.Current.GetInstance<IAccountService>().Sync(false);
            }
            catch(Exception exc)
            {
                Logger.GetLogger().Log($"Error during sync={exc}");
            }
        }
    }
}
