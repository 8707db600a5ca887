/*
 * Contract for toast messages, with separate calls for ordinary and failure messages.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IToastNotificationService
    {
        void Notify(string message);
        void NotifyFail(string message);
    }
}
