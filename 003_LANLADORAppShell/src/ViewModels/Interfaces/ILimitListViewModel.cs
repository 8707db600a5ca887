/*
 * Contract for a searchable list of test limits, with add, search and delete commands and an
 * asynchronous Refresh.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ILimitListViewModel : IBaseViewModel
    {
        ObservableCollection<Limit> Limits { get; set; }

        string SearchText { get; set; }

        ICommand AddCommand { get; set; }

        ICommand SearchCommand { get; set; }

        ICommand DeleteCommand { get; set; }

        Task Refresh();
    }
}
