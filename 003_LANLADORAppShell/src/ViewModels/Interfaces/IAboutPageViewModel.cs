/*
 * Page view model contract built on IBaseViewModel, so it also carries the logger, navigation
 * service and async Initialize/Uninitialize pair, plus its own commands and a collection of
 * Xamarin.Forms views.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAboutPageViewModel : IBaseViewModel
    {
        ICommand EmailLogCommand { get; set; }

        ICommand ChangeUrlCommand { get; set; }

        ICommand SetupViewsCommand { get; set; }

        bool EnableUrlChange { get; set; }

        ObservableCollection<View> Views { get; set; }
    }
}
