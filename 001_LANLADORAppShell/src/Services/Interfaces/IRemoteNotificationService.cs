/*
 * Contract for push notification registration: it exposes a context and a settable current token,
 * registers a given token or obtains one asynchronously, and can unregister.
 */
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IRemoteNotificationService
    {
        IRemoteNotificationContext RemoteNotificationContext { get; }

        string CurrentRegistrationToken { get; set; }

        void RegisterToken(string deviceToken);
        Task<string> RegisterAsync();

        Task UnregisterAsync();

        void RegisterForNotifications();
        void UnRegisterNotifications();
    }
}
