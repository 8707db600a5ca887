using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using FormsBinding = Xamarin.Forms.Binding;
using XamlX = Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public partial class TestSetupsDetailPage : BasePage<ITestSetupsDetailsViewModel>, IModalPage
	{
	}
}
