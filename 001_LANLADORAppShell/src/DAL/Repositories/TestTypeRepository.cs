/*
 * Repository for TestType records that adds nothing to the shared base repository operations.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    public class TestTypeRepository : BaseRepository<TestType>, ITestTypeRepository
    {
        public TestTypeRepository(SqliteDb sqliteDb) : base(sqliteDb)
        {
        }
    }
}
