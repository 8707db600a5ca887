/*
 * Contract for a searchable project list: an observable Projects collection, SearchText paired
 * with a SearchCommand, add, edit and delete commands, an IsPageActive flag, a Refresh returning a
 * Task and a synchronous Clear.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IProjectListViewModel : IBaseViewModel
    {
        ObservableCollection<Project> Projects { get; set; }
        string SearchText { get; set; }
        ICommand AddCommand { get; set; }
        ICommand SearchCommand { get; set; }
        ICommand DeleteCommand { get; set; }
        ICommand EditCommand { get; set; }
        bool IsPageActive { get; set; }
        Task Refresh();
        void Clear();
    }
}
