/*
 * Contract for an installer page listing updates in a get-only collection, with a page model,
 * title, settings-shortcut flag, and commands for refresh, settings, item clicks and per-item
 * buttons.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IInstallerViewModel : IBaseViewModel
    {
        ObservableCollection<InstallerListItem> Updates { get; }

        InstallerPageModel Page { get; }

        bool IsSettingsShortcutActive { get; set; }

        string Title { get; set; }

        ICommand ListItemButtonClickedCommand { get; set; }

        ICommand RefreshClickedCommand { get; set; }

        ICommand ItemClickedCommand { get; set; }

        ICommand SettingsClickedCommand { get; set; }
    }
}
