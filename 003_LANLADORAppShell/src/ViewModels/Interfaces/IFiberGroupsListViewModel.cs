/*
 * Contract for a searchable list of fiber groups in the current project, with commands to select,
 * add, search, edit, delete and show results, an async Refresh, a synchronous Clear and a flag for
 * whether the page is active.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IFiberGroupsListViewModel : IBaseViewModel
    {
        ObservableCollection<FiberGroup> FiberGroups { get; set; }

        string SearchText { get; set; }

        Project CurrentProject { get; set; }

        ICommand SelectedCommand { get; set; }

        ICommand AddCommand { get; set; }

        ICommand SearchCommand { get; set; }

        ICommand EditCommand { get; set; }

        ICommand DeleteCommand { get; set; }

        ICommand ResultCommand { get; set; }

        Task Refresh();

        string ProjectName { get; set; }

        void Clear();

        bool IsPageActive { get; set; }
    }
}
