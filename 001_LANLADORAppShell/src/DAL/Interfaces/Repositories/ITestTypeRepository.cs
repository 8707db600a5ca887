using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    /// <summary>
    /// Test types (OLTS, certification, ...).
    /// </summary>
    public interface ITestTypeRepository : IRepository<TestType>
    {
    }
}
