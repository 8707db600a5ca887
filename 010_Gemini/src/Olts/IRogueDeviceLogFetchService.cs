/*
 * Fetches a log whole, or one numbered chunk at a time with a flag marking the last chunk.
 */
namespace Gemini.Olts
{
    public interface IRogueDeviceLogFetchService
    {
        void Get(OnGetLogCatCompletedListener listener);
        void GetChunks(int chunkNumber, OnGetLogCatCompletedListener listener, bool lastChunk);
    }
}
