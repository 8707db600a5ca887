/*
 * Runs a synchronous full or partial sync.
 */
namespace Gemini.Services.Sync
{
    public interface ISyncOperation
    {
        void Sync(bool fullSync);
    }
}
