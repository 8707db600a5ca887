using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Second step of creating a test setup: shows what the first step chose, takes a description
    /// and saves the setup for the selected organization. The AppShell's test setups hold no
    /// test-specific settings, so there are none to enter here.
    /// </summary>
    public class TestSetupsCreateSecondViewModel : BaseViewModel, IBaseViewModel
    {
        private readonly IDalManager _dalManager;

        public TestSetupsCreateSecondViewModel(ILogger logger, INavigationService navigationService, IDalManager dalManager)
            : base(logger, navigationService)
        {
            _dalManager = dalManager;
            CancelCommand = new Command(async () => await NavigationService.GoBack());
            SaveCommand = new Command(async () => await Save());
        }

        /// <summary>
        /// The setup the first step filled in; set by the page before it shows.
        /// </summary>
        public TestSetupBase TestSetup { get; set; }

        public ICommand CancelCommand { get; }

        public ICommand SaveCommand { get; }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The create steps fill in the same instance each time, so each save takes a new id.
        /// </summary>
        private async Task Save()
        {
            try
            {
                TestSetup.Id = Guid.NewGuid().ToString();
                TestSetup.OrganizationId = ApplicationConstants.SelectedOrganizationId;
                TestSetup.Local = true;
                TestSetup.LastUpdated = Timestamp.CurrentTimestamp();
                await _dalManager.InsertAsync(TestSetup);
                await NavigationService.PopToPage(PageKey.TestSetupsListPageUrl);
            }
            catch (Exception ex)
            {
                Logger.Exception("TestSetupsCreateSecondViewModel: Save Failure ", ex);
            }
        }
    }
}
