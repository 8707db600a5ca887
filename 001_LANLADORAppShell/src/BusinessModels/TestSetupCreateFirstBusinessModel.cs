/*
 * Reads the full lists of test types and fiber modes through the injected data access manager. Any
 * exception is logged and turned into a null result, so callers must treat null as failure, which
 * is different from an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.BusinessModels
{
    public class TestSetupCreateFirstBusinessModel: ITestSetupCreateFirstBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;

        public TestSetupCreateFirstBusinessModel(IDalManager dalManager, ILogger logger)
        {
            _dalManager = dalManager;
            _logger = logger;
        }

        public async Task<List<TestType>> GetTestTypes()
        {
            try
            {
                // With the DalManager shown, GetAsync already logs its own failures and returns
                // null, so a null here can come from either layer.
                var testTypes = await _dalManager.GetAsync<TestType>();
                return testTypes;
            }
            catch (System.Exception ex)
            {
                this._logger.Exception("TestSetupCreateFirstBusinessModel: Get TestTypes Failure", ex);
                return null;
            }
        }

        public async Task<List<FiberMode>> GetFiberModes()
        {
            try
            {
                var fiberModes = await _dalManager.GetAsync<FiberMode>();
                return fiberModes;
            }
            catch (System.Exception ex)
            {
                this._logger.Exception("TestSetupCreateFirstBusinessModel: Get FiberModes Failure", ex);
                return null;
            }
        }
    }
}
