/*
 * Contract for an organization selection view model: an observable Organizations collection, a
 * SelectedOrganization, a SelectCommand, login and text state, and a Refresh returning a Task for
 * awaiting.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IOrganizationViewModel : IBaseViewModel
    {
        bool IsLogin { get; set; }
        string MainText { get; set; }
        ICommand SelectCommand { get; set; }
        ObservableCollection<Organization> Organizations { get; set; }
        Organization SelectedOrganization { get; set; }
        Task Refresh();
    }
}
