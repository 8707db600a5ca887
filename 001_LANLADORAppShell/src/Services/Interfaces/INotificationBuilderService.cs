/*
 * Sends a notification either from a RemoteNotificationMessage or from a title and content with
 * optional number and pageKey.
 */
using LANLADOR.AppShell.AppCore;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface INotificationBuilderService
    {
        void SendNotification(RemoteNotificationMessage message);

        void SendNotification(string title, string content, int? number = null, string pageKey = null);
    }
}
