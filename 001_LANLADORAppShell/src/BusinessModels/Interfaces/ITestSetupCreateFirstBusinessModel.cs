/*
 * Supplies the test type and fiber mode lists, each loaded asynchronously, for creating a test
 * setup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.BusinessModels.Interfaces
{
    public interface ITestSetupCreateFirstBusinessModel
    {
        Task<List<TestType>> GetTestTypes();
        Task<List<FiberMode>> GetFiberModes();
    }
}
