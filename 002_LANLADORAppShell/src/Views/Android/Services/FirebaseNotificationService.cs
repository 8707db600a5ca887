/*
 * Implements IRemoteNotificationService on top of Firebase. RegisterAsync initialises Firebase on
 * a background task, then reads and records the instance ID token. RegisterToken, which the token
 * refresh service also calls, publishes each token change as a messenger message. The constructor
 * marks the notification context as handled by Firebase, and UnregisterAsync deletes the Firebase
 * instance ID in the background.
 */
using System;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Messages;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using Firebase;
using Firebase.Iid;
using GalaSoft.MvvmLight.Messaging;
using Mindscape.Raygun4Net;

namespace LANLADOR.AppShell.Views.Android.Services
{
    public class FirebaseNotificationService : IRemoteNotificationService
    {
        #region Private fields
        private readonly IToastNotificationService _toastNotificationService;
        private ILogger _logger;

        private IMessenger _messenger;
        #endregion

        // Use the event handler to register for The registration completion event
        public event EventHandler<string> OnRegistrationTokenReceived;

        /// <summary>
        /// Injected context; the constructor sets its Handler to Firebase.
        /// </summary>
        public IRemoteNotificationContext RemoteNotificationContext { get; }

        /// <summary>
        /// Null until the first RegisterToken call.
        /// </summary>
        public string CurrentRegistrationToken { get; set; }

        #region Construction
        public FirebaseNotificationService(IRemoteNotificationContext notificationContextService, IToastNotificationService toastNotificationService, ILogger logger, IMessenger messenger)
        {
            _toastNotificationService = toastNotificationService;
            _logger = logger;
            _messenger = messenger;

            RemoteNotificationContext = notificationContextService;
            RemoteNotificationContext.Handler = NotificationHandler.Firebase;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Register the device for notification operations and register with a notification hub
        /// </summary>
        /// <param name="deviceToken">a valid device</param>
        public void RegisterToken(string deviceToken)
        {
            _logger.Information($"{GetType()} got Firebase token {deviceToken}.  Previous Firebase token was{CurrentRegistrationToken}", callerMember: "RegisterToken");

            // Raise an event with the token
            _messenger.Send(new RemoteNotificationTokenReceivedMessage(CurrentRegistrationToken, deviceToken));
            // Updated only after sending, so the message carries both the previous and the new
            // token; on the first call the previous token is null.
            CurrentRegistrationToken = deviceToken;
        }

        /// <summary>
        /// Returns the token read after initialisation, or an empty string when Firebase has none
        /// yet or reading it throws. The error is logged and the caller can retry.
        /// </summary>
        public async Task<string> RegisterAsync()
        {
            _logger?.Information($"{GetType()} about to invoke code that will init Firebase....", callerMember: "RegisterAsync");

            // Initialisation runs on the thread pool. Its errors are caught inside
            // RegisterForNotifications, so a failed initialisation does not stop the token read
            // below.
            await Task.Run(() => RegisterForNotifications());

            string token = string.Empty;

            // We had an issue with #DI and #ndroid.FirebaseInstanceId.Instance.Token, nulls, etc.
            // We have a number of reports of crashes because of this.  Wrap - handle the error, let the user try again, cross our fingers that there IS a registration token.
            try
            {
                token = FirebaseInstanceId.Instance.Token;

                // A null or empty token is neither recorded nor published; the refresh service can
                // still supply a token later through RegisterToken.
                if (string.IsNullOrEmpty(token) == false)
                {
                    RegisterToken(token);
                    _logger?.Information($"{GetType()} Firebase intialized successfully and generated toke {token}", callerMember: "RegisterAsync");
                }
            }
            catch (Exception ex)
            {
                _logger?.Exception("Error accessing FireBaseInstanceId token", ex, callerMember: "RegisterAsync");
            }

            return token ?? string.Empty;
        }


        /// <summary>
        /// Runs UnRegisterNotifications on the thread pool.
        /// </summary>
        public async Task UnregisterAsync()
        {
            await Task.Run(() => UnRegisterNotifications());
        }

        #endregion

        #region Registration helpers
        /// <summary>
        /// Failures are reported to Raygun in the background, shown to the user as a toast and
        /// logged, but not rethrown.
        /// </summary>
        public void RegisterForNotifications()
        {
            try
            {
                _logger.Information($"{GetType()} about to initialize Firebase and generate token....", callerMember: "RegisterForNotifications");

                FirebaseApp.InitializeApp(global::Android.App.Application.Context);
            }
            catch (Exception ex)
            {
                RaygunClient.Current.SendInBackground(new Exception($"FirebaseNotificationService.RegisterForNotifications() Error Registering device", ex));
                _toastNotificationService.Notify(Translations.RemoteNotificationService_UnableToRegister);
                _logger.Exception("Error while registering Firebase", ex, callerMember: "RegisterForNotifications");
            }
        }

        /// <summary>
        /// Deleting the instance ID invalidates the current Firebase token. Errors are only logged,
        /// and CurrentRegistrationToken is left unchanged.
        /// </summary>
        public void UnRegisterNotifications()
        {
            try
            {
                _logger.Information($"{GetType()} about to unregister for Firebase notifications.", callerMember: "UnRegisterNotifications");
                FirebaseInstanceId.Instance.DeleteInstanceId();
            }
            catch (Exception ex)
            {
                _logger.Exception($"Error un-registering device for notifications", ex, callerMember: "UnRegisterNotifications");
            }
        }
        #endregion
    }
}
