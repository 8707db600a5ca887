/*
 * Registers the device with Pushy and publishes the resulting token to the rest of the app through
 * the messenger. RegisterAsync and RegisterForNotifications both call Pushy.Register and then
 * RegisterToken. RegisterToken turns notifications on, starts listening, stores the token and
 * sends RemoteNotificationTokenReceivedMessage. Unregistering only turns notifications off when
 * Pushy reports the device as registered, and it leaves CurrentRegistrationToken unchanged. Pushy
 * failures are sent to Raygun and written to the console. Registration failures also show a toast.
 */
using System;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Messages;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using Android.App;
using GalaSoft.MvvmLight.Messaging;
using ME.Pushy.Sdk;
using Mindscape.Raygun4Net;

namespace LANLADOR.AppShell.Services.Android
{
    public class PushyNotificationService : IRemoteNotificationService
    {
        private readonly IToastNotificationService _toastNotificationService;
        private IMessenger _messenger;
        private ILogger _logger;

        public IRemoteNotificationContext RemoteNotificationContext { get; }

        public PushyNotificationService(IRemoteNotificationContext notificationContextService, IToastNotificationService toastNotificationService, ILogger logger, IMessenger messenger)
        {
            _toastNotificationService = toastNotificationService;
            _logger = logger;
            _messenger = messenger;
            
            // Set up 
            RemoteNotificationContext = notificationContextService;
            // The shared notification context is switched to the integrated inbox with custom
            // event handler as soon as this service is built.
            RemoteNotificationContext.Handler = NotificationHandler.IntegratedInboxWithCustomEvent;
        }

        public void RegisterToken(string deviceToken)
        {
            // The token is included in the log text, so it will appear in any log output.
            _logger.Information($"{GetType()} about to register token for Pushy notifications: {deviceToken}");
            
            // Enable push notifications again after an earlier unregister turned them off
            Pushy.ToggleNotifications(true, Application.Context);

            // Start listening for notifications
            Pushy.Listen(Application.Context);

            Console.WriteLine(deviceToken);
            
            CurrentRegistrationToken = deviceToken;

            // The stored token and the argument are the same value here, so both message fields
            // carry the new token.
            _messenger.Send(new RemoteNotificationTokenReceivedMessage(CurrentRegistrationToken, deviceToken));
        }

        public string CurrentRegistrationToken { get; set; }

        public async System.Threading.Tasks.Task<string> RegisterAsync()
        {
            // The token is reset before registering, so a Pushy failure makes this method return
            // an empty string.
            CurrentRegistrationToken = string.Empty;
            
            try
            {
                // Pushy.Register is called off the caller's thread. A PushyException raised inside
                // it is rethrown by await with its original type, so the catch below still
                // applies.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // Register the current Android device with Pushy
                    CurrentRegistrationToken = Pushy.Register(Application.Context);

                    RegisterToken(CurrentRegistrationToken);

                });
            }
            catch (ME.Pushy.Sdk.Util.Exceptions.PushyException ex)
            {
                RaygunClient.Current.SendInBackground(new Exception($"PushyNotificationService.RegisterAsync() Error Registering device", ex));
                // Besides reporting, the user sees a translated toast, which requires
                // ToastNotificationService to have been given an activity.
                _toastNotificationService.Notify(Translations.RemoteNotificationService_UnableToRegister);
                // Write to console
                Console.WriteLine(ex);
            }

            return CurrentRegistrationToken;
        }
        
        /// <summary>
        /// Notifications are only disabled through Pushy. The device stays registered, and a later
        /// RegisterToken turns them back on.
        /// </summary>
        public async System.Threading.Tasks.Task UnregisterAsync()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var isRegistered = Pushy.IsRegistered(Application.Context);

                    if (isRegistered)
                    {
                        _logger.Information($"{GetType()} about to unregister for PushyMe notifications.");

                        // Disable push notifications
                        Pushy.ToggleNotifications(false, Application.Context);
                    }
                }
                catch (ME.Pushy.Sdk.Util.Exceptions.PushyException ex)
                {
                    RaygunClient.Current.SendInBackground(new Exception($"PushyNotificationService.UnregisterAsync() Error unregistering device", ex));
                    // Write to console
                    Console.WriteLine(ex);
                }
            });
        }

        public void RegisterForNotifications()
        {
            try
            {
                // Register the current Android device with Pushy
                CurrentRegistrationToken = Pushy.Register(Application.Context);


                RegisterToken(CurrentRegistrationToken);
            }
            catch (ME.Pushy.Sdk.Util.Exceptions.PushyException ex)
            {
                RaygunClient.Current.SendInBackground(new Exception($"PushyNotificationService.RegisterAsync() Error Registering device", ex));
                _toastNotificationService.Notify(Translations.RemoteNotificationService_UnableToRegister);
                // Write to console
                Console.WriteLine(ex);
            }
        }

        public void UnRegisterNotifications()
        {
            try
            {
                // Same logic as UnregisterAsync, but synchronous on the calling thread.
                bool isRegistered = Pushy.IsRegistered(Application.Context);
                
                if (isRegistered)
                {
                    _logger.Information($"{GetType()} about to unregister for Pushy notifications.");

                    // Disable push notifications
                    Pushy.ToggleNotifications(false, Application.Context);
                }
            }
            catch (ME.Pushy.Sdk.Util.Exceptions.PushyException ex)
            {
                RaygunClient.Current.SendInBackground(new Exception($"PushyNotificationService.UnregisterAsync() Error unregistering device", ex));
                // Write to console
                Console.WriteLine(ex);
            }
        }
    }
}
