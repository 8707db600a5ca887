using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.BusinessModels
{
    public class TestSetupsListBusinessModel : ITestSetupsListBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;

        public TestSetupsListBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        /// <summary>
        /// The test setups of the selected organization that are neither deleted nor archived;
        /// null when the read fails.
        /// </summary>
        public async Task<List<TestSetupBase>> GetTestSetupList()
        {
            try
            {
                return await _dalManager.GetAsync<TestSetupBase>(e => !e.Deleted && !e.Archived && e.OrganizationId == ApplicationConstants.SelectedOrganizationId);
            }
            catch (System.Exception e)
            {
                _logger.Exception("TestSetupsListBusinessModel: Get Test Setup List Failure ", e);
            }

            return null;
        }

        /// <summary>
        /// A soft delete, as for projects: the row is kept with Deleted and Local set so the
        /// deletion can be synced. Returns false if the update fails.
        /// </summary>
        public async Task<bool> DeleteTestSetup(TestSetupBase testSetup)
        {
            try
            {
                testSetup.Deleted = true;
                testSetup.Local = true;
                testSetup.LastUpdated = Timestamp.CurrentTimestamp();

                return await _dalManager.UpdateAsync(testSetup);
            }
            catch (System.Exception e)
            {
                _logger.Exception("TestSetupsListBusinessModel: Delete Test Setup Failure ", e);
            }

            return false;
        }
    }
}
