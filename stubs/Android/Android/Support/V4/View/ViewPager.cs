// Stands in for the support library's Android.Support.V4.View ViewPager and PagerAdapter: the pager keeps its
// current page and has the adapter make that page (and its neighbours within the offscreen limit) on the main
// looper, as a layout pass would; a new page raises PageSelected.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");
        }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public string GetPageTitle(int position)
        {
            Java.Lang.ICharSequence title = GetPageTitleFormatted(position);
            return title == null ? null : title.ToString();
        }

        public virtual float GetPageWidth(int position)
        {
            return 1f;
        }

        public virtual void NotifyDataSetChanged()
        {
            if (DataSetChanged != null)
                DataSetChanged(this, EventArgs.Empty);
        }
    }

    public class ViewPager : ViewGroup
    {
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _current;
        private bool _posted;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>
        /// Never raised here, and no listener gets OnPageScrolled or OnPageScrollStateChanged,
        /// since pages switch without scrolling; the support library's pager raises both while a
        /// page is dragged or animated.
        /// </summary>
        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        /// <summary>
        /// Any value is kept as set; the support library's setter raises values below 1 to 1, so
        /// here a limit of 0 makes only the current page and a negative one makes none.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public bool HorizontalScrollBarEnabled { get; set; }

        public bool HorizontalFadingEdgeEnabled { get; set; }

        public int PageMargin { get; set; }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                {
                    _adapter.DataSetChanged -= OnDataSetChanged;
                    _adapter.StartUpdate(this);
                    foreach (KeyValuePair<int, Java.Lang.Object> item in _items.ToList())
                        _adapter.DestroyItem(this, item.Key, item.Value);
                    _adapter.FinishUpdate(this);
                    _items.Clear();
                }
                _adapter = value;
                _current = 0;
                if (value != null)
                    value.DataSetChanged += OnDataSetChanged;
                PostPopulate();
            }
        }

        public int CurrentItem
        {
            get { return _current; }
            set { SetCurrentItem(value, true); }
        }

        /// <summary>
        /// smoothScroll is ignored and the page changes at once; the support library's pager
        /// animates the scroll when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(_adapter.Count - 1, item));
            bool changed = item != _current;
            _current = item;
            // Before its first layout the pager only notes the page; the layout pass makes it.
            if (_items.Count == 0)
                PostPopulate();
            else
                Populate();
            if (changed)
                RaisePageSelected(item);
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveOnPageChangeListener(IOnPageChangeListener listener)
        {
            _listeners.Remove(listener);
        }

        public void SetOnPageChangeListener(IOnPageChangeListener listener)
        {
            // Clears every listener added with AddOnPageChangeListener; the support library keeps
            // the set listener apart from the added ones, so there it replaces only an earlier set
            // one.
            _listeners.Clear();
            if (listener != null)
                _listeners.Add(listener);
        }

        public void ClearOnPageChangeListeners()
        {
            _listeners.Clear();
        }

        /// <summary>Only the current page shows.</summary>
        internal override IEnumerable<Android.Views.View> Children()
        {
            Java.Lang.Object current;
            if (_adapter == null || !_items.TryGetValue(_current, out current))
                return Enumerable.Empty<Android.Views.View>();
            return base.Children().Where(v => _adapter.IsViewFromObject(v, current)).ToList();
        }

        private void PostPopulate()
        {
            if (_posted)
                return;
            _posted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                _posted = false;
                Populate();
            });
        }

        internal override void OnLayoutPass()
        {
            Populate();
        }

        /// <summary>Makes the pages within the offscreen limit of the current one and drops the others (once the pager is laid out).</summary>
        private void Populate()
        {
            if (_adapter == null || !InLayout)
                return;
            int count = _adapter.Count;
            _adapter.StartUpdate(this);
            foreach (KeyValuePair<int, Java.Lang.Object> item in _items.ToList())
            {
                if (item.Key >= count || Math.Abs(item.Key - _current) > OffscreenPageLimit)
                {
                    _adapter.DestroyItem(this, item.Key, item.Value);
                    _items.Remove(item.Key);
                }
            }
            for (int position = Math.Max(0, _current - OffscreenPageLimit); position <= Math.Min(count - 1, _current + OffscreenPageLimit); position++)
            {
                if (!_items.ContainsKey(position))
                    _items[position] = _adapter.InstantiateItem(this, position);
            }
            Java.Lang.Object primary;
            if (_items.TryGetValue(_current, out primary))
                _adapter.SetPrimaryItem(this, _current, primary);
            _adapter.FinishUpdate(this);
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            _adapter.StartUpdate(this);
            foreach (KeyValuePair<int, Java.Lang.Object> item in _items.ToList())
            {
                // Only PositionNone has an effect here: a page whose returned position differs
                // from its key stays under its old position, while the support library moves it,
                // and the current page with it, to the new position.
                int position = _adapter.GetItemPosition(item.Value);
                if (position == PagerAdapter.PositionNone)
                {
                    _adapter.DestroyItem(this, item.Key, item.Value);
                    _items.Remove(item.Key);
                }
            }
            _adapter.FinishUpdate(this);
            if (_current >= _adapter.Count)
                _current = Math.Max(0, _adapter.Count - 1);
            Populate();
        }

        private void RaisePageSelected(int position)
        {
            foreach (IOnPageChangeListener listener in _listeners.ToList())
                listener.OnPageSelected(position);
            if (PageSelected != null)
                PageSelected(this, new PageSelectedEventArgs(position));
        }

        public interface IOnPageChangeListener : Android.Runtime.IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; private set; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; private set; }
            public float PositionOffset { get; private set; }
            public int PositionOffsetPixels { get; private set; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; private set; }
        }
    }
}
