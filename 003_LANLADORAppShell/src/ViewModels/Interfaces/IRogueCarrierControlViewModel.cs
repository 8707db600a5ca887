/*
 * Contract exposing an observable RogueCarrierInformation collection, a connected flag and a
 * connect command; unlike its sibling interfaces, it does not extend IBaseViewModel.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using LANLADOR.Components.UI.AppShell.Framework.Models;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IRogueCarrierControlViewModel
    {
        ObservableCollection<RogueCarrierInformation> RogueCarrierInformationCollection { get; set; }
        bool IsRogueCarrierConnected { get; set; }
        ICommand ConnectToRogueCommand { get; set; }
    }
}
