/*
 * Sync step for entity type T that receives its repository as an argument on each call, and either
 * syncs using the given SyncType or reports whether items are pending.
 */
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.Services.Interfaces;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.DAL.Interfaces.SyncOperations
{
    public interface ISyncOperation<T> where T : class, new()
    {
        Task Sync(IRepository<T> repository, SyncType syncType);
        Task<bool> IsSyncPending(IRepository<T> repository);
    }
}
