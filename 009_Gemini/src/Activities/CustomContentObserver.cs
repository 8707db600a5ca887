/*
 * Forwards every content-change notification to the given listener by calling UpdateDataSet with
 * no filter, and does nothing when the listener is null.
 */
using Android.Database;
using Android.OS;

namespace Gemini.Activities
{
    public class CustomContentObserver : ContentObserver
    {
        private readonly IRecycleAdapterListener parent;

        public CustomContentObserver(IRecycleAdapterListener parent) : base((Handler)null)
        {
            this.parent = parent;
        }

        public override void OnChange(bool selfChange)
        {
            parent?.UpdateDataSet();
        }
    }
}
