/*
 * Builds the test setups list page from its XAML, then resolves the list view model from the
 * global service locator and exposes it through the ViewModel override.
 */
using System.CodeDom.Compiler;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CommonServiceLocator;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using FormsBinding = Xamarin.Forms.Binding;
using XamlX = Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	public partial class TestSetupsListPage : BasePage<ITestSetupsListViewModel>, IModalPage
	{
		private readonly ITestSetupsListViewModel _viewModel;
		public TestSetupsListPage()
		{
			InitializeComponent();

			// Until this assignment, ViewModel returns null, so anything that reads it while
			// InitializeComponent runs gets no view model.
			_viewModel = ServiceLocator.Current.GetInstance<ITestSetupsListViewModel>();
		}

		public override ITestSetupsListViewModel ViewModel => _viewModel;
	}
}
