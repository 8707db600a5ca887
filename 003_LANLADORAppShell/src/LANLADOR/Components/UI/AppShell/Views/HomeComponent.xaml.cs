/*
 * A StackLayout view whose contents come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.Components.UI.AppShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeComponent : StackLayout
    {
        public HomeComponent()
        {
            // Builds the XAML-defined children; they do not exist before this call.
            InitializeComponent();
        }
    }
}
