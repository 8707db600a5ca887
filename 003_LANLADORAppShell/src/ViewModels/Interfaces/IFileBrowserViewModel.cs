/*
 * Contract for a file browser page: a list of FileBrowserListItem entries, current and last path
 * text, readiness and back-navigation flags, and commands for toolbar and per-item actions.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IFileBrowserViewModel : IBaseViewModel
    {
        /// <summary>
        /// Get-only, so callers change the list's contents rather than replace the collection.
        /// </summary>
        ObservableCollection<FileBrowserListItem> Files { get; }

        string Title { get; set; }

        string LastPath { get; set; }

        string CurrentPath { get; set; }

        bool IsClientReady { get; set; }

        bool CanGoBack { get; set; }

        ICommand BackClickedCommand { get; set; }

        ICommand RefreshClickedCommand { get; set; }

        ICommand SearchClickedCommand { get; set; }

        ICommand ModuleClickedCommand { get; set; }

        ICommand PlusClickedCommand { get; set; }

        ICommand ItemClickedCommand { get; set; }

        ICommand EditCommand { get; set; }

        ICommand DeleteCommand { get; set; }
    }
}
