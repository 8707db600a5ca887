/*
 * Contract for showing one selected Limit, with the same length and loss fields as the create
 * form. Here the fiber type, loss choice and custom-limit flag are strings rather than objects or
 * indexes, and it adds a Cancel command and an async Refresh.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface ILimitDetailsViewModel : IBaseViewModel
    {
        string Title { get; set; }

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

        string SelectedFiberType { get; set; }

        string SelectedLoss { get; set; }

        /// <summary>
        /// A string, not a bool, despite its Is prefix.
        /// </summary>
        string IsCustomTestLimit { get; set; }

        Limit SelectedLimit { get; set; }

        Task Refresh();

        ICommand CancelCommand { get; set; }
    }
}
