/*
 * Contract for a connect screen with OnActivated and OnDeactivated calls, settable message, scan
 * button text and image source, and scan or already-paired commands.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IRogueConnectViewModel : IBaseViewModel
    {
        void OnActivated();
        void OnDeactivated();
        bool ShowAlreadyPaired { get; set; }
        string UserMessage { get; set; }
        string ScanButtonText { get; set; }
        string ImageSource { get; set; }
        ICommand ScanToConnectCommand { get; set; }
        ICommand AlreadyPairedCommand { get; set; }
    }
}
