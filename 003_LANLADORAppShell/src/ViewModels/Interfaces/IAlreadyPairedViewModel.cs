/*
 * Contract for a view model listing paired items with header, footer, image and message text,
 * activated through OnActivated.
 */
using System.Collections.ObjectModel;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAlreadyPairedViewModel : IBaseViewModel
    {
        void OnActivated();

        string ImageSource { get; set; }

        string UnitHeaderText { get; set; }

        string UnitFooterText { get; set; }

        string UserMessage { get; set; }

        /// <summary>
        /// Set-only, so callers can push a selection in but cannot read it back through this
        /// interface.
        /// </summary>
        PairedItemView SelectedItem { set; }

        ObservableCollection<PairedItemView> PairedItems { get; set; }
    }
}
