/*
 * Contract for developer-mode settings: a command to change installer developer mode, its current
 * flag, and a URL-change switch.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IDeveloperModeViewModel
    {
        ICommand ChangeInstallerDeveloperModeCommand { get; set; }

        bool InstallerDeveloperModeEnabled { get; set; }

        bool EnableUrlChange { get; set; }
    }
}
