/*
 * Page view model contract, on top of IBaseViewModel, exposing an observable collection of
 * ExternalComponent entries.
 */
using System.Collections.ObjectModel;
using LANLADOR.AppShell.ViewModels.Types;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IExternalComponentsListViewModel : IBaseViewModel
    {
        ObservableCollection<ExternalComponent> ExternalComponents { get; set; }
    }
}
