/*
 * Xamarin.Forms page for logging settings that loads its compiled XAML and supplies the base
 * page's ViewModel with a LoggingSettingsViewModel resolved from the service locator.
 */
using LANLADOR.AppShell.Kernel;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggingSettingsPage : BasePage<LoggingSettingsViewModel>, IModalPage
    {
		private readonly LoggingSettingsViewModel _viewModel;

		public LoggingSettingsPage ()
		{
			InitializeComponent ();

			// The ViewModel override returns this field, so it stays null until this line runs.
			_viewModel = ServiceLocator.Current.GetInstance<LoggingSettingsViewModel>();
        }

	    public override LoggingSettingsViewModel ViewModel => _viewModel;
	}
}
