/*
 * Declares a single Sync call whose flag asks for a full sync.
 */
namespace Gemini.Services.Sync
{
    public interface ISyncDelegate
    {
        void Sync(bool fullSync);
    }
}
