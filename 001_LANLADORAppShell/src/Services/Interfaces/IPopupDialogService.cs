/*
 * Contract for a popup dialog, with or without custom confirm and cancel texts, that reports its
 * outcome through a callback taking a bool and a string.
 */
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IPopupDialogService
    {
        Task Show(string title, string text, string buttonConfirmText, string buttonCancelText, System.Action<bool, string> afterHideCallback);
        Task Show(string title, string text, System.Action<bool, string> afterHideCallback);
    }
}
