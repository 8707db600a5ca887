/*
 * Contract for picking SelectedMiteToUrl from MitetoEnvironmentSettings, with a switch allowing
 * change and a synchronous Refresh.
 */
using System.Collections.ObjectModel;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IMitetoAddressViewModel
    {
        string SelectedMiteToUrl { get; set; }

        bool EnableUrlChange { get; set; }

        ObservableCollection<string> MitetoEnvironmentSettings { get; set; }

        void Refresh();
    }
}
