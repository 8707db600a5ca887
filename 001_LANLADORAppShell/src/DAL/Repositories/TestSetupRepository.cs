using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;

namespace LANLADOR.AppShell.DAL.Repositories
{
    /// <summary>
    /// Test setups need nothing beyond the base repository operations.
    /// </summary>
    public class TestSetupRepository : BaseRepository<TestSetupBase>, ITestSetupRepository
    {
        public TestSetupRepository(SqliteDb sqliteDb) : base(sqliteDb)
        {
        }
    }
}
