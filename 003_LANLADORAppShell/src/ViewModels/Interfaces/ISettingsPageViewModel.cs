/*
 * Contract for a settings page view model: commands for changing the URL, opening licenses,
 * emailing the log, cancelling and toggling installer developer mode, settable app name, version
 * and Rogue carrier and module text, and flags for showing status, enabling URL change and the
 * developer mode state.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ISettingsPageViewModel : IBaseViewModel
    {
        ICommand ChangeUrlCommand { get; set; }
        ICommand OpenSourceLicensesCommand { get; set; }
        ICommand EmailLogCommand { get; set; }
        ICommand CancelCommand { get; set; }
        void Refresh();

        string SelectedMiteToUrl { get; set; }
        ICommand UrlChangeCommand { get; set; }
        string VersionNumber { get; set; }
        string AppName { get; set; }
        ICommand ChangeInstallerDeveloperModeCommand { get; set; }
        string RogueCarrierName { get; set; }
        string RogueCarrierNumber { get; set; }
        string RogueModuleName { get; set; }
        string RogueModuleNumber { get; set; }
        bool ShowRogueStatus { get; set; }
        bool EnableUrlChange { get; set; }
        bool InstallerDeveloperModeEnabled { get; set; }
    }
}
