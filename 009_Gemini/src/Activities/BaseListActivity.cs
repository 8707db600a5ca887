using Android.Widget;

namespace Gemini.Activities
{
    /// <summary>
    /// Base for screens built around one cursor list: the layout's list (the platform list id) is
    /// found when the content view is set, and the adapter shows the current rows.
    /// </summary>
    public abstract class BaseListActivity<TAdapter> : BaseFragmentActivity where TAdapter : CursorAdapter
    {
        protected ListView _list;
        protected TAdapter _adapter;

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            _list = FindViewById<ListView>(Android.Resource.Id.List);
        }

        /// <summary>
        /// Redraws the list from the adapter's cursor.
        /// </summary>
        protected virtual void UpdateCursor()
        {
            _adapter.NotifyDataSetChanged();
        }
    }
}
