/*
 * Contract holding one flag: whether the app shell handles notifications.
 */
namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface INotificationsToggleControlViewModel : IBaseViewModel
    {
        bool AppShellHandlesNotifications { get; set; }
    }
}
