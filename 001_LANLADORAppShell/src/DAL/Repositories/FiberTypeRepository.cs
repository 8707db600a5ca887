/*
 * Exposes FiberType rows with only the storage operations inherited from BaseRepository and adds
 * no members.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    public class FiberTypeRepository : BaseRepository<FiberType>, IFiberTypeRepository
    {
        public FiberTypeRepository(SqliteDb sqliteDb) : base(sqliteDb)
        {
        }
    }
}
