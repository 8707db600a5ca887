/*
 * Registers the device for Firebase Cloud Messaging pushes and turns push data into local project
 * notifications. RegisterAsync first checks Google Play Services. It then runs InitFirebase on a
 * worker thread, which creates the default Firebase app if none exists and then sets up the
 * Android notification channel. Last, it sends the current instance-ID token to the IGalaxyClient
 * found through ServiceLocator. ShowNotification parses the action text and passes a project-type
 * message to the injected notification builder. Handler reports FCM, but the handler name sent to
 * the client is mapped to GCM.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using CommonServiceLocator;
using Firebase;
using Firebase.Iid;
using Gemini.Client;
using Gemini.Shared;
using Gemini.Shared.Services;
using RemoteNotificationMessage = LANLADOR.AppShell.AppCore.RemoteNotificationMessage;
using RemoteNotificationAction = LANLADOR.AppShell.AppCore.Enums.RemoteNotificationAction;

namespace Gemini.Services
{
    public class FcmNotificationService : IPushNotificationService
    {
        private readonly LANLADOR.AppShell.Services.Interfaces.INotificationBuilderService _notificationBuilderService;

        public FcmNotificationService(LANLADOR.AppShell.Services.Interfaces.INotificationBuilderService notificationBuilderService)
        {
            _notificationBuilderService = notificationBuilderService;
        }

        /// <summary>
        /// This is a constant, so every check elsewhere against NotificationHandler.FCM passes for
        /// this service.
        /// </summary>
        public NotificationHandler Handler => NotificationHandler.FCM;

        public async System.Threading.Tasks.Task RegisterAsync()
        {
            // Without Play Services, RegisterAsync finishes without initializing Firebase or
            // registering a token.
            if (IsPlayServicesAvailable())
            {
                // Awaiting the worker task makes sure Firebase is set up before the token is read
                // on the next line.
                await System.Threading.Tasks.Task.Run(() => InitFirebase());
                // A null token is passed on and rejected by RegisterDeviceWithMiteto, so a device
                // without a token is skipped quietly.
                RegisterDeviceWithMiteto(FirebaseInstanceId.Instance?.Token);
            }
        }

        public void ShowNotification(string action, string projectUid, string projectName = null)
        {
            RemoteNotificationAction notificationAction;
            // The parse ignores case and its result is not checked, so an unknown or null action
            // leaves notificationAction at the enum's zero value.
            Enum.TryParse(action, true, out notificationAction);
            // The type is always Project, and projectName may be null when the caller leaves it
            // out.
            _notificationBuilderService.SendNotification(new RemoteNotificationMessage { NotificationType = LANLADOR.AppShell.AppCore.Enums.RemoteNotificationType.Project, ProjectUid = projectUid, ProjectName = projectName, Action = notificationAction });
        }

        public async System.Threading.Tasks.Task UnregisterAsync()
        {
        }

        private void CreateNotificationChannel()
        {
            // The token is read here only for the console log.
            string token = FirebaseInstanceId.Instance.Token;
            Console.WriteLine("Firebase Token " + token);

            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            Context context = Android.App.Application.Context;

            // The channel id, name and description all come from string resources, with default
            // importance.
            var channel = new Android.App.NotificationChannel(context.GetString(Resource.String.default_notification_channel_id),
                                                  context.GetString(Resource.String.default_notification_channel_name),
                                                  Android.App.NotificationImportance.Default)
            {
                Description = context.GetString(Resource.String.default_notification_channel_description)
            };

            // If the context is null or the system service is not a NotificationManager, no
            // channel is created and nothing is reported.
            var notificationManager = context?.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            notificationManager?.CreateNotificationChannel(channel);
        }

        public bool IsPlayServicesAvailable()
        {
            Context context = Android.App.Application.Context;
            // The result is a ConnectionResult code, and only Success counts as available.
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (resultCode == Android.Gms.Common.ConnectionResult.Success)
            {
                Console.WriteLine("[IsPlayServicesAvailable()] Google Play Services is available.");
                return true;
            }
            else
            {
                // An error the user could resolve is only logged, because no resolution dialog is
                // shown, and both failure branches return false.
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    string errorString = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode);
                    Console.WriteLine("IsPlayServicesAvailable(): " + errorString);
                }
                else
                {
                    Console.WriteLine("[IsPlayServicesAvailable()] This device is not supported");
                }
                return false;
            }
        }

        private void RegisterDeviceWithMiteto(string token)
        {
            // A null or empty token is logged and dropped, and no registration call is made.
            if (string.IsNullOrEmpty(token))
            {
                Console.WriteLine("[RegisterDeviceWithMiteto()] Token was empty...");
                return;
            }

            // The client is looked up at call time, so the ServiceLocator must already be
            // configured when RegisterAsync runs.
            IGalaxyClient galaxyClient = ServiceLocator.Current.GetInstance<IGalaxyClient>();
            // Handler is always FCM here, so handlerType is always GCM and the name sent is "gcm".
            var handlerType = Handler == NotificationHandler.FCM ? NotificationHandler.GCM : Handler;  // Miteto understands gcm as 'fcm'
            galaxyClient.Register(token, $"{handlerType}".ToLower());
        }

        private void InitFirebase()
        {
            Context context = Android.App.Application.Context;
            try
            {
                // Checking for existing apps avoids initializing the default FirebaseApp a second
                // time on a later RegisterAsync.
                var apps = Firebase.FirebaseApp.GetApps(context);
                var hasApp = apps.Any();

                if (!hasApp)
                {
                    // The app id and sender id come from GalaxyEnvironment rather than from a
                    // bundled config.
                    var options = new FirebaseOptions.Builder()
                      .SetApplicationId(GalaxyEnvironment.FirebaseAppId)
                      .SetGcmSenderId(GalaxyEnvironment.GalaxyGcmId)
                      .Build();
                    FirebaseApp.InitializeApp(context, options);
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so RegisterAsync still goes on to read and
                // register the token.
                Console.WriteLine($"[FcmNotificationService].InitFirebase() Error {e}");
            }

            // This sits outside the try, so the channel is created even when Firebase
            // initialization threw.
            CreateNotificationChannel();
        }
    }
}
