/*
 * Builds the about-section content view from XAML, then resolves its view model from the service
 * locator and sets that as the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommonServiceLocator;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms;

namespace LANLADOR.Components.UI.AppShell.Views
{
	public partial class AboutControlView : ContentView
	{
		readonly IAboutControlViewModel _aboutControlViewModel;

		public AboutControlView()
		{
			InitializeComponent ();
			// The view model must already be registered with ServiceLocator.Current, or
			// construction of this view fails here.
			_aboutControlViewModel = ServiceLocator.Current.GetInstance<IAboutControlViewModel>();
			BindingContext = _aboutControlViewModel;
		}
	}
}
