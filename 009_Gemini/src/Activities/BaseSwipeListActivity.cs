/*
 * Routes row taps from a swipe-enabled list to one abstract OnListItemClicked hook. Taps can
 * arrive as plain item clicks or through the swipe library's front-view click callback. Before the
 * base class refreshes the cursor, it closes any rows that were swiped open.
 */
using System;
using Android.Views;
using Android.Widget;
using FortySevenDeg.SwipeListView;

namespace Gemini.Activities
{
    public abstract class BaseSwipeListActivity<TAdapter> : BaseListActivity<TAdapter> where TAdapter : CursorAdapter
    {
        protected SwipeListView _listView;

        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            // The layout's list must be a SwipeListView; any other list type makes the cast yield
            // null and the activity throws.
            _listView = _list as SwipeListView;
            if (_listView == null) { throw new Exception("Expected the list view in a BaseSwipeListActivity to be of type FortySevenDeg.SwipeListView, make sure the list is a swipelistview in your layout"); }

            _listView.ItemClick += OnListItemClick;
            _listView.SetSwipeListViewListener(new SwipeListViewListener(this));
        }

        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            OnListItemClicked(e.View);
        }

        class SwipeListViewListener : BaseSwipeListViewListener
        {
            private BaseSwipeListActivity<TAdapter> parent;

            public SwipeListViewListener(BaseSwipeListActivity<TAdapter> parent)
            {
                this.parent = parent;
            }

            public override void OnClickFrontView(int p0)
            {
                // Builds a fresh row view from the adapter for position p0 instead of passing on
                // the row currently on screen.
                var view = parent._adapter.GetView(p0, null, null);
                parent.OnListItemClicked(view);
            }
        }

        protected abstract void OnListItemClicked(View view);

        protected override void UpdateCursor()
        {
            _listView.CloseOpenedItems();
            base.UpdateCursor();
        }
    }
}
