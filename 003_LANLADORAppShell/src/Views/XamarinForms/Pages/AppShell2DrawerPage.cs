/*
 * Builds the shell's drawer in code: labels for the current user and organization sit above a menu
 * list. The page binds to IAppShell2DrawerPageViewModel from the service locator. The list binds
 * to that view model's DrawerComponentVM, whose Menus and TemplateSelector supply the rows. A tap
 * on a row is handed to that row's own OnTapped action.
 */
using CommonServiceLocator;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    /// <summary>
    /// The drawer (master page) of the shell: the user and organization, then the drawer's menu
    /// rows and section headers. Tapping a row runs its action.
    /// </summary>
    public class AppShell2DrawerPage : ContentPage
    {
        private readonly IAppShell2DrawerPageViewModel _viewModel;

        public AppShell2DrawerPage()
        {
            _viewModel = ServiceLocator.Current.GetInstance<IAppShell2DrawerPageViewModel>();
            BindingContext = _viewModel;

            var userLabel = new Label { FontAttributes = FontAttributes.Bold, Margin = new Thickness(10, 10, 10, 0) };
            userLabel.SetBinding(Label.TextProperty, nameof(IAppShell2DrawerPageViewModel.CurrentUserName));
            var orgLabel = new Label { Margin = new Thickness(10, 0, 10, 10) };
            orgLabel.SetBinding(Label.TextProperty, nameof(IAppShell2DrawerPageViewModel.CurrentOrgName));

            // The list gets its own binding context so that the Menus path resolves against
            // DrawerComponentVM rather than the page's view model.
            MenuList = new ListView { HasUnevenRows = true, BindingContext = _viewModel.DrawerComponentVM };
            MenuList.SetBinding(ListView.ItemsSourceProperty, nameof(IDrawerComponentViewModel.Menus));
            MenuList.ItemTemplate = _viewModel.DrawerComponentVM.TemplateSelector;
            MenuList.ItemTapped += OnItemTapped;

            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(userLabel);
            layout.Children.Add(orgLabel);
            layout.Children.Add(MenuList);
            Content = layout;
        }

        public IAppShell2DrawerPageViewModel ViewModel => _viewModel;

        public ListView MenuList { get; }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted.
            MenuList.SelectedItem = null;
            var item = e.Item as DrawerItemViewModel;
            // Section headers are not actions.
            if (item == null || item.IsSectionHeader)
                return;
            // A row without an action does nothing when tapped.
            item.OnTapped?.Invoke();
        }
    }
}
