/*
 * Builds the page from its XAML, then resolves its IWakeLockViewModel once from the service
 * locator and hands that instance to the base page through the ViewModel override.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WakeLockTestPage : BasePage<IWakeLockViewModel>
    {
        private readonly IWakeLockViewModel _viewModel;

        public WakeLockTestPage()
        {
            InitializeComponent();

            // The service locator must be configured before this page is constructed.
            this._viewModel = ServiceLocator.Current.GetInstance<IWakeLockViewModel>();
        }
       
        /// <summary>
        /// Returns the same instance on every read.
        /// </summary>
        public override IWakeLockViewModel ViewModel
        {
            get { return this._viewModel; }
        }
    }
}
