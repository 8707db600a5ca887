/*
 * Three sync states: NotSyncing is zero, then one and two.
 */
namespace Gemini.Shared
{
    public enum CloudSyncStateEnum
    {
        NotSyncing = 0,
        Syncing,
        SyncingWithBacklog,
    }
}
