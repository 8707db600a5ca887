/*
 * Entry point that takes a RemoteNotificationMessage for handling.
 */
using LANLADOR.AppShell.AppCore;

namespace LANLADOR.AppShell.Services
{
    public interface IRemoteNotificationEventService
    {
        void HandleNotification(RemoteNotificationMessage message);

    }
}
