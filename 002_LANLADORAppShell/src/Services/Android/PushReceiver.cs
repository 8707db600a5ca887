/*
 * Receives Pushy push broadcasts, converts their extras into a RemoteNotificationMessage, and
 * either shows a notification locally or hands the message to the app's notification event
 * service. The constructor resolves dependencies and sets NotificationsEnabled only when
 * resolution succeeds. OnReceive does nothing while it is false. A shared setting selects which
 * path a message takes.
 */
using System;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Services.Interfaces;
using Android.App;
using Android.Content;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using Mindscape.Raygun4Net;
using Console = System.Console;

namespace LANLADOR.AppShell.Services.Android
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "pushy.me" })]
    public class PushReceiver : BroadcastReceiver
    {
        IRemoteNotificationEventService _notificationEventService;
        private ISettings _settings;
        private ILogger _logger;
        private INotificationBuilderService _notificationBuilderService;
        
        // Stays false when the event service cannot be resolved or the locator throws
        // InvalidOperationException, which makes OnReceive ignore every broadcast.
        private bool NotificationsEnabled { get; set; }

        public PushReceiver()
        {
            InjectDependencies();
        }

        private void InjectDependencies()
        {
            try
            {
                _settings = Plugin.Settings.CrossSettings.Current;
                // When ServiceLocator.Current is null, the ?. yields null without throwing, so
                // NotificationsEnabled still becomes true with no logger or event service.
                _logger = ServiceLocator.Current?.GetInstance<ILogger>();

                try
                {
                    _notificationEventService = ServiceLocator.Current?.GetInstance<IRemoteNotificationEventService>();
                }
                catch (ActivationException ex)
                {
                    DebugToLogOrConsole(String.Format("{0}.InjectDependencies NOTIFICATIONS DISABLED {1}", GetType(), ex));
                    // Leaving early here skips setting NotificationsEnabled, which switches this
                    // receiver off.
                    return;
                }
            }
            catch (System.InvalidOperationException ex)
            {
                InfoToLogOrConsole($"[PushReceiver] InvalidOperationException - Incoming notification when the app is not loaded in memory.{ex}");
                return;
            }

            NotificationsEnabled = true;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (!NotificationsEnabled)
            {
                return;
            }

            InfoToLogOrConsole($"Received Pushy push message");

            if (intent == null || intent.Extras == null)
            {
                return;
            }
            
            // Create a Newtonsoft JSON object out of the Intent extras
            var jsonExtras = new JObject();

            foreach (var key in intent.Extras.KeySet())
            {
                // Every extra is converted with a string cast into a flat JSON object, so the
                // RemoteNotificationMessage properties are filled only from string values.
                jsonExtras.Add(key, (string) intent.Extras.Get(key));
            }

            // Parse Pushy attributes into a RemoteNotificationMessage object
            var message = jsonExtras.ToObject<RemoteNotificationMessage>();

            InfoToLogOrConsole(JsonConvert.SerializeObject(message));

            // Available?
            if (_settings.GetValueOrDefault(ApplicationConstants.LetAppShellHandlePushNotifications, false))
            {
                // Initialize the notification builder service                    
                _notificationBuilderService = new NotificationBuilderService(context);

                // Send the message for displaying
                _notificationBuilderService.SendNotification(message);
            }
            else
            {
                // If the target service is not registered or we've no logger registered...
                if ( _notificationEventService == null || _logger == null )
                {
                    // Early out.
                    InfoToLogOrConsole($"[PushReceiver] - Incoming notification ignored.");
                    return;
                }

                // Notify the registered service
                _notificationEventService?.HandleNotification(message);
            }           
        }

        // Falls back to the console when no logger was resolved, and ignores null messages.
        private void InfoToLogOrConsole(string message)
        {
            if (message == null)
                return;
            
            if (_logger == null)
            {
                // Send to the console
                Console.WriteLine(message);
                return;
            }
            
            _logger.Information(message);
        }

        private void DebugToLogOrConsole(string message)
        {
            if (message == null)
                return;
            
            // Unlike InfoToLogOrConsole, this drops the message when no logger is set.
            _logger?.Debug(message);
        }
    }
}
