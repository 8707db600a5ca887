/*
 * Connects Pushy push notifications to the app. RegisterAsync gets a device token from Pushy on a
 * worker thread and passes it to the backend client, sending the handler name as the platform.
 * ShowNotification turns an incoming action string into a project notification for the builder
 * service. UnregisterAsync only switches Pushy notifications off.
 */
using System;
using Android.App;
using CommonServiceLocator;
using ME.Pushy.Sdk;
using Gemini.Client;
using Gemini.Shared;
using Gemini.Shared.Services;
using RemoteNotificationMessage = LANLADOR.AppShell.AppCore.RemoteNotificationMessage;
using RemoteNotificationAction = LANLADOR.AppShell.AppCore.Enums.RemoteNotificationAction;

namespace Gemini.Services
{
    /// <summary>
    /// Pushy push service for Foundation devices: it registers the device with Pushy and the
    /// token with the backend, and turns notifications off again on unregister.
    /// </summary>
    public class PushyNotificationService : IPushNotificationService
    {
        /// <summary>
        /// Builds and shows the local notification for each message passed to ShowNotification.
        /// </summary>
        private readonly LANLADOR.AppShell.Services.Interfaces.INotificationBuilderService _notificationBuilderService;

        public PushyNotificationService(LANLADOR.AppShell.Services.Interfaces.INotificationBuilderService notificationBuilderService)
        {
            _notificationBuilderService = notificationBuilderService;
        }

        /// <summary>
        /// Also sent to the backend in lower case, so "PushyMe" is registered as "pushyme".
        /// </summary>
        public NotificationHandler Handler => NotificationHandler.PushyMe;

        public async System.Threading.Tasks.Task RegisterAsync()
        {
            // Pushy registers over the network, so it runs on a worker thread.
            string token = await System.Threading.Tasks.Task.Run(() => Pushy.Register(Application.Context));
            // Runs after the await, once Pushy has returned a token; a null or empty token stops
            // there.
            RegisterDeviceWithMiteto(token);
        }

        public void ShowNotification(string action, string projectUid, string projectName = null)
        {
            RemoteNotificationAction notificationAction;
            // The parse result is ignored, so a null or unknown action (matched without regard to
            // case) leaves notificationAction at the enum's default value, and the notification is
            // still sent.
            Enum.TryParse(action, true, out notificationAction);
            _notificationBuilderService.SendNotification(new RemoteNotificationMessage { NotificationType = LANLADOR.AppShell.AppCore.Enums.RemoteNotificationType.Project, ProjectUid = projectUid, ProjectName = projectName, Action = notificationAction });
        }

        public async System.Threading.Tasks.Task UnregisterAsync()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Only switches notifications off on a registered device; the device stays
                // registered with Pushy, and the backend is not told.
                if (Pushy.IsRegistered(Application.Context))
                {
                    Pushy.ToggleNotifications(false, Application.Context);
                }
            });
        }

        private void RegisterDeviceWithMiteto(string token)
        {
            // A missing token is only written to the console, and nothing is sent to the backend.
            if (string.IsNullOrEmpty(token))
            {
                Console.WriteLine("[RegisterDeviceWithMiteto()] Token was empty...");
                return;
            }

            // Resolved when called, so IGalaxyClient must already be registered with the service
            // locator by then.
            IGalaxyClient galaxyClient = ServiceLocator.Current.GetInstance<IGalaxyClient>();
            galaxyClient.Register(token, $"{Handler}".ToLower());
        }
    }
}
