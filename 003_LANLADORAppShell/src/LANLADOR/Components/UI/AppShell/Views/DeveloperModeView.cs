using CommonServiceLocator;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// About screen section that turns the installer's developer mode on and off.
    /// </summary>
    public class DeveloperModeView : ContentView
    {
        public DeveloperModeView()
        {
            var modeSwitch = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            modeSwitch.SetBinding(Switch.IsToggledProperty, "InstallerDeveloperModeEnabled", BindingMode.OneWay);
            // The switch only asks the view model to change the mode; it then shows what the
            // installer reports.
            modeSwitch.Toggled += (sender, e) =>
            {
                if (BindingContext is IDeveloperModeViewModel vm && e.Value != vm.InstallerDeveloperModeEnabled)
                    vm.ChangeInstallerDeveloperModeCommand?.Execute(null);
            };

            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5) };
            row.Children.Add(new Label { Text = "Installer developer mode", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
            row.Children.Add(modeSwitch);

            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.Gray });
            layout.Children.Add(row);
            Content = layout;

            BindingContext = ServiceLocator.Current.GetInstance<IDeveloperModeViewModel>();
        }
    }
}
