/*
 * A compiled XAML page, flagged as modal through IModalPage, that resolves its view model from the
 * global service locator once during construction and hands that same instance to BasePage through
 * the ViewModel override.
 */
using LANLADOR.AppShell.Views.XamarinForms.Behaviours;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using LANLADOR.AppShell.Views.XamarinForms.Styles;

using CommonServiceLocator;

using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSetupsCreateFirstPage : BasePage<LANLADOR.AppShell.ViewModels.Interfaces.ITestSetupsCreateFirstViewModel>, IModalPage
    {
        private readonly LANLADOR.AppShell.ViewModels.Interfaces.ITestSetupsCreateFirstViewModel _viewModel;

        public TestSetupsCreateFirstPage()
        {
            InitializeComponent();

            // Resolved after InitializeComponent, so the view model is still null while the XAML
            // loads.
            _viewModel = ServiceLocator.Current.GetInstance<LANLADOR.AppShell.ViewModels.Interfaces.ITestSetupsCreateFirstViewModel>();
        }

        /// <summary>
        /// Returns the cached field, so repeated reads never query the locator again.
        /// </summary>
        public override LANLADOR.AppShell.ViewModels.Interfaces.ITestSetupsCreateFirstViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }
}
