/*
 * Contract for listing test setups in their TestSetupBase form and deleting one, the delete
 * returning a boolean.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface ITestSetupsListBusinessModel
    {
        Task<List<TestSetupBase>> GetTestSetupList();
        Task<bool> DeleteTestSetup(TestSetupBase testSetup);
    }
}
