/*
 * Page view model contract exposing a collection of Xamarin.Forms views for notification settings.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface INotificationSettingsViewModel : IBaseViewModel
    {
        ObservableCollection<View> Views { get; set; }
    }
}
