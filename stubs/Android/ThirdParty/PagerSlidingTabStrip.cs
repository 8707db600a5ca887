// Stands in for the PagerSlidingTabStrip binding: a strip of tabs, one per page of a ViewPager (the page titles);
// a tap on a tab shows its page.
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;

namespace PagerSlidingTabStrip
{
    public class PagerSlidingTabStrip : HorizontalScrollView
    {
        private readonly LinearLayout _tabs;
        private ViewPager _pager;

        public PagerSlidingTabStrip(Context context) : this(context, null)
        {
        }

        public PagerSlidingTabStrip(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _tabs = new LinearLayout(context);
            AddView(_tabs);
        }

        /// <summary>Builds one tab per page of the pager's adapter.</summary>
        public void SetViewPager(ViewPager pager)
        {
            _pager = pager;
            NotifyDataSetChanged();
        }

        public void NotifyDataSetChanged()
        {
            _tabs.RemoveAllViews();
            if (_pager == null || _pager.Adapter == null)
                return;
            for (int position = 0; position < _pager.Adapter.Count; position++)
            {
                int page = position;
                var tab = new Button(Context) { Text = _pager.Adapter.GetPageTitle(position) };
                tab.Click += (sender, e) => _pager.SetCurrentItem(page, true);
                _tabs.AddView(tab);
            }
        }

        /// <summary>Refreshes the title of one tab from the adapter.</summary>
        public void UpdateTab(int position)
        {
            var tab = _tabs.GetChildAt(position) as TextView;
            if (tab != null && _pager != null && _pager.Adapter != null)
                tab.Text = _pager.Adapter.GetPageTitle(position);
        }
    }
}
