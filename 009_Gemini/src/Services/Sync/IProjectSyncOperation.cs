/*
 * Sync operation that also offers an asynchronous full or partial sync.
 */
using System.Threading.Tasks;

namespace Gemini.Services.Sync
{
    public interface IProjectSyncOperation : ISyncOperation
    {
        Task SyncAsync(bool fullSync);
    }
}
