/*
 * Second step of creating a test setup. The page resolves its view model from the service locator
 * and hands it the TestSetupBase filled in by the first step. NavigationService can build this
 * page from a one-element parameter array holding that setup.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSetupsCreateSecondPage : BasePage<TestSetupsCreateSecondViewModel>, IModalPage
    {
        private readonly TestSetupsCreateSecondViewModel _viewModel;

        /// <param name="testSetup">The setup the first step filled in.</param>
        public TestSetupsCreateSecondPage(TestSetupBase testSetup)
        {
            InitializeComponent();
            _viewModel = ServiceLocator.Current.GetInstance<TestSetupsCreateSecondViewModel>();
            _viewModel.TestSetup = testSetup;
        }

        public override TestSetupsCreateSecondViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }
}
