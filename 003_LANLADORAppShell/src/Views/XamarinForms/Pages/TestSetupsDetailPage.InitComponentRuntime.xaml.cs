using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using FormsBinding = Xamarin.Forms.Binding;
using XamlX = Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public partial class TestSetupsDetailPage : BasePage<ITestSetupsDetailsViewModel>, IModalPage
	{
		/// <summary>
		/// Loads the page from the XAML that a resource or file provider supplies.
		/// </summary>
		private void __InitComponentRuntime()
		{
			XamlX.Extensions.LoadFromXaml(this, typeof(TestSetupsDetailPage));
		}
	}
}
