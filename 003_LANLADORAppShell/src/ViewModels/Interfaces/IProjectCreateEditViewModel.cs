/*
 * Contract for a project create-or-edit form: settable Title and ProjectName, a CurrentProject,
 * cancel and create-edit commands, and synchronous Refresh and Clear methods.
 */
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IProjectCreateEditViewModel : IBaseViewModel
    {
        string Title { get; set; }
        ICommand CancelCommand { get; set; }
        ICommand CreateEditCommand { get; set; }
        string ProjectName { get; set; }
        Project CurrentProject { get; set; }
        void Refresh();
        void Clear();
    }
}
