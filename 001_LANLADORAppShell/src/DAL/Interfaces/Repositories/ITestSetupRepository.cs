using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    /// <summary>
    /// Test setups of the organizations.
    /// </summary>
    public interface ITestSetupRepository : IRepository<TestSetupBase>
    {
    }
}
