/*
 * Builds the Rogue section in code: a grey separator line, a header with the title and a Connect
 * button, and a BindableLayout stack that creates one label and value row per item of
 * RogueCarrierInformationCollection. Every binding is by property name against the view model
 * resolved from the service locator, so those names must match the IRogueCarrierControlViewModel
 * implementation.
 */
using CommonServiceLocator;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Converters;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// About screen section with the Rogue carrier's versions, one row per entry, and a connect
    /// button while no carrier is connected.
    /// </summary>
    public class RogueCarrierControlView : ContentView
    {
        public RogueCarrierControlView()
        {
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.Children.Add(new Label { Text = "Rogue", Margin = new Thickness(5, 0), FontAttributes = FontAttributes.Bold, FontSize = 20, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center }, 0, 0);
            var connect = new Xamarin.Forms.Button { Text = "Connect", Margin = new Thickness(5), VerticalOptions = LayoutOptions.Center };
            connect.SetBinding(Xamarin.Forms.Button.CommandProperty, "ConnectToRogueCommand");
            // InverseBooleanConverter hides the button once IsRogueCarrierConnected is true and
            // shows it while it is false.
            connect.SetBinding(IsVisibleProperty, "IsRogueCarrierConnected", converter: new InverseBooleanConverter());
            header.Children.Add(connect, 1, 0);

            var rows = new StackLayout { Spacing = 0 };
            rows.SetBinding(BindableLayout.ItemsSourceProperty, "RogueCarrierInformationCollection");
            // The template builds a new row for each item, and each item is expected to expose
            // Label and Value properties for the two labels.
            BindableLayout.SetItemTemplate(rows, new DataTemplate(() =>
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(5, 2) };
                var label = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                label.SetBinding(Label.TextProperty, "Label");
                var value = new Label { HorizontalOptions = LayoutOptions.End };
                value.SetBinding(Label.TextProperty, "Value");
                row.Children.Add(label);
                row.Children.Add(value);
                return row;
            }));

            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.Gray });
            layout.Children.Add(header);
            layout.Children.Add(rows);
            Content = layout;

            // Set last, after every binding exists; ServiceLocator.Current must already be
            // configured when this view is constructed.
            BindingContext = ServiceLocator.Current.GetInstance<IRogueCarrierControlViewModel>();
        }
    }
}
