/*
 * Contract for a searchable test setup list: an observable TestSetups collection, a
 * SelectedTestSetup, search, add and delete commands, an IsPageActive flag and an awaitable
 * Refresh.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ITestSetupsListViewModel : IBaseViewModel
    {
        string SearchText { get; set; }
        ICommand SearchCommand { get; set; }
        ICommand DeleteCommand { get; set; }
        ObservableCollection<TestSetupBase> TestSetups { get; set; }
        ICommand AddCommand { get; set; }
        Task Refresh();
        TestSetupBase SelectedTestSetup { get; set; }
        bool IsPageActive { get; set; }
    }
}
