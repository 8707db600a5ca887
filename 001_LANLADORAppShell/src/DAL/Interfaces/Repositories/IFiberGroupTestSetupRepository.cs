using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    /// <summary>
    /// The test setups chosen for each fiber group.
    /// </summary>
    public interface IFiberGroupTestSetupRepository : IRepository<FiberGroupTestSetup>
    {
    }
}
