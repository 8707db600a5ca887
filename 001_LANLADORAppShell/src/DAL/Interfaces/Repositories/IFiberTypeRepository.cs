using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.DAL.Interfaces.Repositories
{
    /// <summary>
    /// Fiber types a limit or fiber group refers to.
    /// </summary>
    public interface IFiberTypeRepository : IRepository<FiberType>
    {
    }
}
