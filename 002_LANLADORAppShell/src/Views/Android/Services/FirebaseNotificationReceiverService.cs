/*
 * Receives Firebase Cloud Messaging data messages and routes them. Depending on a stored setting,
 * a message is either shown as a system notification by a builder service or handed to the app's
 * remote notification event service. Dependencies come from CrossSettings and the common service
 * locator once, in the constructor. A failed lookup leaves notifications disabled for that service
 * instance, so every message it receives is dropped. A second service listens for token refreshes
 * and forwards the new registration token to the registered IRemoteNotificationService.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Android;
using LANLADOR.AppShell.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Firebase.Messaging;
using CommonServiceLocator;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Firebase.Iid;
using Android.Util;
using Android.App;

namespace LANLADOR.AppShell.Views.Android.Services
{
    /// <summary>
    ///  The Miteto wrapper around the Firebase Messages client in Android
    ///    This class will emit a system notification, an then attempt to pass the message to the Apps IRemoteNotificationService
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    // Override FirebaseMessagingService from https://developer.xamarin.com/guides/android/under_the_hood/xamarin.firebase_and_xamarin.googleplayservices/?noredirect=on
    public class FirebaseNotificationReceiverService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationReceiverService";
        IRemoteNotificationEventService _notificationEventService;
        INotificationBuilderService _notificationBuilderService;
        ISettings _settings;
        ILogger _logger;

        // True only when the constructor's lookups finished without an ActivationException or
        // InvalidOperationException.
        bool NotificationsEnabled { get; set; }

        public FirebaseNotificationReceiverService()
        {
            InjectDependencies();
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Checked first, so nothing is logged or built when the dependency lookup failed.
                if (!NotificationsEnabled)
                {
                    return;
                }

                InfoToLogOrConsole("Received Firebase message");

                // A new builder is created for every message, bound to this service as its
                // context.
                _notificationBuilderService = new NotificationBuilderService(this);

                // Message data is a string-to-string map. Copying it into a JObject lets Json.NET
                // map keys onto RemoteNotificationMessage properties by name; keys with no
                // matching property are ignored under default settings.
                JObject jsonExtras = new JObject();
                foreach (KeyValuePair<string, string> kv in message.Data)
                {
                    jsonExtras.Add(kv.Key, kv.Value);
                }

                RemoteNotificationMessage notificationMessage = jsonExtras.ToObject<RemoteNotificationMessage>();

                InfoToLogOrConsole(JsonConvert.SerializeObject(notificationMessage));

                // When the LetAppShellHandlePushNotifications setting is true, the AppShell posts
                // the notification itself; the default of false hands the message to the app
                // instead.
                if (_settings.GetValueOrDefault(ApplicationConstants.LetAppShellHandlePushNotifications, false))
                {
                    _notificationBuilderService.SendNotification(notificationMessage);
                }
                else
                {
                    // Without the event service or the logger the app is treated as not loaded,
                    // and the message is only logged.
                    if (_notificationEventService == null || _logger == null)
                    {
                        InfoToLogOrConsole($"[{TAG}] - Incoming notification ignored because the app is not loaded. {JsonConvert.SerializeObject(notificationMessage)}");
                        return;
                    }

                    _notificationEventService?.HandleNotification(notificationMessage);
                }
            }
            catch (JsonException jex)
            {
                // Json.NET errors while converting the data to the message type are logged and not
                // rethrown.
                InfoToLogOrConsole($"{TAG}: Miteto Notification message could not be interpreted: {jex.Message} ");
            }
            catch (NullReferenceException nrex)
            {
                // A null reference during handling is also only logged; other exception types
                // propagate out of this method.
                InfoToLogOrConsole($"{TAG}: Most likely the app was not running when a message came in. {nrex.Message} ");
            }
        }

        // Settings and logger are fetched first. An ActivationException for the event service, or
        // an InvalidOperationException from the locator, returns before NotificationsEnabled is
        // set.
        void InjectDependencies()
        {
            try
            {
                _settings = CrossSettings.Current;
                _logger = ServiceLocator.Current?.GetInstance<ILogger>();
                try
                {
                    _notificationEventService = ServiceLocator.Current?.GetInstance<IRemoteNotificationEventService>();
                }
                catch (ActivationException dex)
                {
                    DebugToLogOrConsole($"{GetType()}.InjectDependencies NOTIFICATIONS DISABLED {dex}");
                    return;
                }
            }
            catch (InvalidOperationException ex)
            {
                InfoToLogOrConsole($"NotificationReceiverService: No ServiceLocator exists. {ex.Message} ");
                return;
            }
            NotificationsEnabled = true;
        }

        // Writes at Information level through the logger when one was resolved, otherwise to the
        // console; null messages are ignored.
        void InfoToLogOrConsole(string message)
        {
            if (message == null) { return; }

            if (_logger == null)
            {

                System.Console.WriteLine(message);
            }
            else
            {
                _logger.Information(message, callerMember: "InfoToLogOrConsole");
            }
        }

        // Unlike the Info variant, this discards debug output when no logger is available.
        void DebugToLogOrConsole(string message)
        {
            if (message == null) { return; }

            if (_logger != null)
            {
                _logger.Debug(message, callerMember: "DebugToLogOrConsole");
            }
        }

    }

    // See: https://firebase.google.com/docs/cloud-messaging/android/client#sample-register
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationRegistrationService : FirebaseInstanceIdService
    {
        private const string TAG = "FirebaseNotificationRegistrationService";

        // Called when the Firebase instance ID token changes. It reads the new token and, if the
        // container has an IRemoteNotificationService registered, passes it to RegisterToken;
        // otherwise it only logs a warning.
        public override void OnTokenRefresh()
        {
            Log.Info(TAG, $"{GetType()}.OnTokenRefres() received a token refresh call from FCM. calling base class...");

            base.OnTokenRefresh();

            var refreshedToken = FirebaseInstanceId.Instance.Token;

            Log.Info(TAG, $"{GetType()}.OnTokenRefesh() got FCM token {refreshedToken}");

            if (CommonServiceLocator.ServiceLocator.Current != null)
            {
                var isc = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAtlasIoc>();
                if (isc.IsRegistered<IRemoteNotificationService>())
                {
                    Log.Info(TAG, $"{GetType()} about to invoke FirebaseNoticationService.RegisterToken({refreshedToken})");
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IRemoteNotificationService>().RegisterToken(refreshedToken);
                }
                else
                {
                    Log.Warn(TAG, "Firebase token received but no instance of IRemoteNotificationService was available to process it.");
                }
            }
            else
            {
                Log.Warn(TAG, "Firebase token received but the DI was not registered.");
            }
        }
    }
}
