/*
 * Contract for a form creating a test limit. Maximum length, loss per connector and per slice, and
 * the Maxloss fields from 850Nm to 1625Nm are all held as strings. Fiber type and loss choice are
 * picked by index, and four flags control the visibility of single-mode and multimode total-loss
 * and fiber-loss fields.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ILimitCreateViewModel : IBaseViewModel
    {
        string MaxLength { get; set; }

        string LimitName { get; set; }

        string LossPerConnector { get; set; }

        string LossPerSlice { get; set; }

        string Maxloss850Nm { get; set; }

        string Maxloss1300Nm { get; set; }

        string Maxloss1310Nm { get; set; }

        string Maxloss1490Nm { get; set; }

        string Maxloss1550Nm { get; set; }

        string Maxloss1625Nm { get; set; }

        FiberType SelectedFiberType { get; set; }

        ObservableCollection<FiberType> FiberTypes { get; set; }

        /// <summary>
        /// Index-based selection, paired with FiberTypeSelectedIndex below for the fiber type
        /// choice.
        /// </summary>
        int LossSelectedIndex { get; set; }

        int FiberTypeSelectedIndex { get; set; }

        bool IsSinglemodeTotalLossVisible { get; set; }

        bool IsSinglemodeFiberLossVisible { get; set; }

        bool IsMultimodeTotalLossVisible { get; set; }

        bool IsMultimodeFiberLossVisible { get; set; }

        ICommand CancelCommand { get; set; }

        ICommand CreateCommand { get; set; }

        Task Refresh();
    }
}
