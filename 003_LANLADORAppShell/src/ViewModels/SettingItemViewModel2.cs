using System.Windows.Input;
using LANLADOR.AppShell.BusinessModels;
using LANLADOR.AppShell.Services.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// One row of the settings list; tapping it opens the setting's page.
    /// </summary>
    public class SettingItemViewModel2
    {
        public SettingItemViewModel2(SettingItem settingItem, INavigationService navigationService)
        {
            SettingItem = settingItem;
            NavigateToSettingPageCommand = new Command(async () => await navigationService.NavigateTo(settingItem.PageUrl));
        }

        public SettingItem SettingItem { get; }

        public ICommand NavigateToSettingPageCommand { get; }
    }
}
