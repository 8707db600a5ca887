/*
 * Contract for a home page view model that holds a home component view model plus setup and
 * menu-click commands.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAppShell2HomePageViewModel
    {
        IHomeComponentViewModel HomeComponentVM { get; set; }

        ICommand SetupHomePage { get; set; }

        ICommand MenuClickedCommand { get; set; }
    }
}
