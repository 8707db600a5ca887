/*
 * Contract for a form that creates a fiber group within a project. Start fiber number, fiber
 * count, connections and splice count are held as strings, the fiber type is chosen from a
 * collection either by item or by index, and Create and Cancel commands act on the form. Refresh
 * is asynchronous while Clear is synchronous.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IFiberGroupCreateViewModel : IBaseViewModel
    {
        void Clear();

        bool EnableFiberGroupConnection { get; set; }

        ICommand CancelCommand { get; set; }

        ICommand CreateCommand { get; set; }

        string FiberGroupName { get; set; }

        string Title { get; set; }

        /// <summary>
        /// Held as text like the other count fields, so any numeric use needs parsing first.
        /// </summary>
        string StartFiberNumber { get; set; }

        string NumberOfFiber { get; set; }

        string Connections { get; set; }

        string SpliceCount { get; set; }

        bool MPOConnectionType { get; set; }

        Project CurrentProject { get; set; }

        FiberGroup CurrentFiberGroup { get; set; }

        ObservableCollection<FiberType> FiberTypes { get; set; }

        FiberType SelectedFiberType { get; set; }

        int FiberTypeSelectedIndex { get; set; }

        Task Refresh();

        ObservableCollection<FiberGroupTestSetup> FiberGroupTestSetups { get; set; }
    }
}
