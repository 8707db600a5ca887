using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// Message, error and confirmation dialogs shown to the user.
    /// </summary>
    public interface IDialogService
    {
        Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback);
        Task ShowError(string message, string title, string buttonText, Action afterHideCallback);
        Task ShowMessage(string message, string title);
        Task ShowMessageBox(string message, string title);
        Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback);
        /// <summary>
        /// Returns true when the user chose the confirm button.
        /// </summary>
        Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback = null);
    }
}
