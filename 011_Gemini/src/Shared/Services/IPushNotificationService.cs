using System.Threading.Tasks;

namespace Gemini.Shared.Services
{
    /// <summary>
    /// Push notification service that exposes a common api to towards its implementations. Currently this is used
    /// by FCM, PushMe, and APN subsystems. This service exposes how to register, unregister with and receive 
    /// notifications with a given subsystem.
    /// </summary>
    public interface IPushNotificationService
    {
        /// <summary>
        /// The type of notification service. May be private but seems like a fair bit of back and forth (if).
        /// </summary>
        NotificationHandler Handler { get; }

        /// <summary>
        /// Registers the device with the the underlying notification subsystem.
        /// </summary>
        /// <remarks>
        /// The result needs to be sent to Flogger and it should be stored in shared preferences so that
        /// the ProjectUI application can determine, later on, how to retrieve that token when loggin in manually.
        /// </remarks>
        Task RegisterAsync();

        /// <summary>
        /// Unregisters with the underlying notification subsystem.
        /// </summary>
        Task UnregisterAsync();

        /// <summary>
        /// Notification has been built by the platform, just display the notification.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="projectUid"></param>
        /// <param name="projectName"></param>
        void ShowNotification(string action, string projectUid, string projectName = null);
    }
}
