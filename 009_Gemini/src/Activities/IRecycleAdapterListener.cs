/*
 * Callback that content observers use to ask a list to reload, optionally filtered.
 */
namespace Gemini.Activities
{
    public interface IRecycleAdapterListener
    {
        void UpdateDataSet(string filter = null);
    }
}
