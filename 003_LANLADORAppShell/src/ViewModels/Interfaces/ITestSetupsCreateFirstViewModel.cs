/*
 * Contract for a test setup creation form that advances with NextCommand or stops with
 * CancelCommand; it holds name and description text, a fiber mode picked from FiberModes, an
 * ITestType picked from TestTypes, and an awaitable Refresh.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ITestSetupsCreateFirstViewModel : IBaseViewModel
    {
        ICommand CancelCommand { get; set; }
        ICommand NextCommand { get; set; }
        Task Refresh();
        string TestSetupName { get; set; }
        string Description { get; set; }
        FiberMode SelectedFiberMode { get; set; }
        ObservableCollection<FiberMode> FiberModes { get; set; }
        ITestType SelectedTestType { get; set; }
        ObservableCollection<ITestType> TestTypes { get; set; }
    }
}
