/*
 * Shows an error dialog with a title, a message and close-button text, and cancels it.
 */
namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IErrorDialogService
    {
        void ShowDialog(string title, string message, string closeButtonText);
        void Cancel();
    }
}
