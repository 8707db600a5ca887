/*
 * Adds no members; passes the logger and navigation service straight to BaseViewModel's
 * constructor.
 */
namespace LANLADOR.AppShell.Views.XamarinForms.ViewModels
{
    public class FodyBaseViewModel : AppShell.ViewModels.BaseViewModel
    {
        public FodyBaseViewModel(AppShell.Services.Interfaces.ILogger logger, AppShell.Services.Interfaces.INavigationService navigationService) : base(logger, navigationService)
        {
        }
    }
}
