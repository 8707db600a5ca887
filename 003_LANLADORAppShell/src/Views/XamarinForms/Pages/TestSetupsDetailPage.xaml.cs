using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class TestSetupsDetailPage : BasePage<ITestSetupsDetailsViewModel>, IModalPage
    {
        private readonly ITestSetupsDetailsViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSetupsDetailPage"/> class.
        /// </summary>
        /// <param name="testSetup">The test setup.</param>
        public TestSetupsDetailPage(TestSetupBase testSetup)
        {
            InitializeComponent();
            // Whether each page gets its own view model instance or a shared one depends on the
            // locator's registration.
            _viewModel = ServiceLocator.Current.GetInstance<ITestSetupsDetailsViewModel>();
            // SelectedTestSetup is set through ViewModel, which returns _viewModel, so this line
            // must come after the service locator lookup; swapping them would dereference null.
            ViewModel.SelectedTestSetup = testSetup;
        }

        /// <summary>
        /// Gets the model linked with this identifier. (View-ViewModel relationship)
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public override ITestSetupsDetailsViewModel ViewModel
        {
            get
            {
                // This getter never reaches the locator; it returns the instance fetched once in
                // the constructor.
                return _viewModel;
            }
        }
    }
}
