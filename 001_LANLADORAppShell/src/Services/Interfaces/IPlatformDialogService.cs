/*
 * Contract for native alerts: a one-button alert taking an Action callback, and a confirm dialog
 * whose callback receives a bool; both return Task<bool>.
 */
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IPlatformDialogService
    {
        Task<bool> ShowAlert(string title, string content, string okButton, System.Action callback);

        Task<bool> ShowAlertConfirm(string title, string content, string confirmButton, string cancelButton, System.Action<bool> callback);
    }
}
