// Stands in for Mono.Android's Android.Widget AdapterView, ListView, GridView and Spinner: a list builds one row
// view per item of its adapter (its children, rebuilt when the adapter's data changes); a click on a row raises
// ItemClick, a new selection raises ItemSelected on the main looper, as Android does after layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    /// <summary>
    /// Android's AdapterView throws UnsupportedOperationException from AddView, RemoveView,
    /// RemoveViewAt and RemoveAllViews; this stub keeps ViewGroup's versions, which AbsListView
    /// uses to hold its rows.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;

        private IOnItemClickListener _onItemClickListener;
        private IOnItemLongClickListener _onItemLongClickListener;
        private IOnItemSelectedListener _onItemSelectedListener;
        private int _selected = InvalidPosition;
        private int _notifiedSelection = InvalidPosition;
        private View _emptyView;
        private bool _selectionPosted;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        /// <summary>The adapter, whatever its interface.</summary>
        internal abstract IAdapter RawAdapter { get; }

        public int Count
        {
            get { return RawAdapter == null ? 0 : RawAdapter.Count; }
        }

        /// <summary>The view shown in place of an empty list: setting it, and each change of the data, shows the one of the two that fits (the other is gone), as on Android.</summary>
        public View EmptyView
        {
            get { return _emptyView; }
            set
            {
                _emptyView = value;
                UpdateEmptyStatus();
            }
        }

        internal void UpdateEmptyStatus()
        {
            if (_emptyView == null)
                return;
            bool empty = RawAdapter == null || RawAdapter.IsEmpty;
            _emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
        }

        public virtual int SelectedItemPosition
        {
            get { return _selected; }
        }

        public virtual long SelectedItemId
        {
            get { return _selected == InvalidPosition || RawAdapter == null ? InvalidRowId : RawAdapter.GetItemId(_selected); }
        }

        public virtual Java.Lang.Object SelectedItem
        {
            get { return _selected == InvalidPosition || RawAdapter == null || _selected >= RawAdapter.Count ? null : RawAdapter.GetItem(_selected); }
        }

        public virtual View SelectedView
        {
            get { return _selected == InvalidPosition ? null : RowAt(_selected); }
        }

        public IOnItemClickListener OnItemClickListener
        {
            get { return _onItemClickListener; }
            set { _onItemClickListener = value; }
        }

        public IOnItemSelectedListener OnItemSelectedListener
        {
            get { return _onItemSelectedListener; }
            set { _onItemSelectedListener = value; }
        }

        public IOnItemLongClickListener OnItemLongClickListener
        {
            get { return _onItemLongClickListener; }
            set { _onItemLongClickListener = value; }
        }

        public void SetOnItemClickListener(IOnItemClickListener listener)
        {
            _onItemClickListener = listener;
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener)
        {
            _onItemSelectedListener = listener;
        }

        public void SetOnItemLongClickListener(IOnItemLongClickListener listener)
        {
            _onItemLongClickListener = listener;
        }

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return RawAdapter == null || position < 0 || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);
        }

        public long GetItemIdAtPosition(int position)
        {
            return RawAdapter == null || position < 0 || position >= RawAdapter.Count ? InvalidRowId : RawAdapter.GetItemId(position);
        }

        public virtual int GetPositionForView(View view)
        {
            for (int position = 0; position < Count; position++)
            {
                View row = RowAt(position);
                if (row == view || view.IsDescendantOf(row))
                    return position;
            }
            return InvalidPosition;
        }

        /// <summary>The row view of an item (built from the adapter when first asked for).</summary>
        internal abstract View RowAt(int position);

        /// <summary>For the host: the row view of an item, or null.</summary>
        public View RowView(int position)
        {
            return RowAt(position);
        }

        /// <summary>For the host: tells the listeners of a new selection now rather than on the next looper pass.</summary>
        public void NotifySelectionNow()
        {
            NotifySelection();
        }

        /// <summary>Runs what a tap on row position runs: the item click listener and ItemClick; false when nothing listened.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            bool handled = false;
            if (_onItemClickListener != null)
            {
                _onItemClickListener.OnItemClick(this, view, position, id);
                handled = true;
            }
            if (ItemClick != null)
            {
                ItemClick(this, new ItemClickEventArgs(this, view, position, id));
                handled = true;
            }
            return handled;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            bool handled = false;
            if (_onItemLongClickListener != null)
                handled = _onItemLongClickListener.OnItemLongClick(this, view, position, id);
            if (ItemLongClick != null)
            {
                var args = new ItemLongClickEventArgs(true, this, view, position, id);
                ItemLongClick(this, args);
                handled |= args.Handled;
            }
            return handled;
        }

        public virtual void SetSelection(int position)
        {
            SelectPosition(position);
        }

        internal override void OnLayoutPass()
        {
            NotifySelection();
        }

        /// <summary>Moves the selection; the listeners hear of a change once the main looper runs (as after Android's layout pass).</summary>
        internal void SelectPosition(int position)
        {
            _selected = position;
            if (_selectionPosted)
                return;
            _selectionPosted = true;
            new Handler(Looper.MainLooper).Post(NotifySelection);
        }

        /// <summary>Raises ItemSelected (or NothingSelected) now when the selection differs from the one last told (once the view is laid out).</summary>
        internal void NotifySelection()
        {
            _selectionPosted = false;
            if (!InLayout)
                return;
            int position = _selected;
            if (position >= Count)
                position = _selected = Count > 0 ? Count - 1 : InvalidPosition;
            if (position == _notifiedSelection)
                return;
            _notifiedSelection = position;
            if (position == InvalidPosition)
            {
                if (_onItemSelectedListener != null)
                    _onItemSelectedListener.OnNothingSelected(this);
                if (NothingSelected != null)
                    NothingSelected(this, new NothingSelectedEventArgs(this));
                return;
            }
            View view = RowAt(position);
            long id = RawAdapter.GetItemId(position);
            if (_onItemSelectedListener != null)
                _onItemSelectedListener.OnItemSelected(this, view, position, id);
            if (ItemSelected != null)
                ItemSelected(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        public interface IOnItemClickListener : Android.Runtime.IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemLongClickListener : Android.Runtime.IJavaObject
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener : Android.Runtime.IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; private set; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract T Adapter { get; set; }

        internal override IAdapter RawAdapter
        {
            get { return Adapter; }
        }
    }

    /// <summary>A list of rows: header views, then one row per item of the adapter (the children), then footer views.</summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private readonly List<View> _headers = new List<View>();
        private readonly List<View> _footers = new List<View>();
        private readonly Dictionary<int, bool> _checked = new Dictionary<int, bool>();
        private IListAdapter _adapter;
        private List<View> _rows;

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string mode = attrs == null ? null : attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "choiceMode");
            // Only singleChoice and multipleChoice are read; Android also maps multipleChoiceModal
            // to MultipleModal, which stays None here.
            if (mode == "singleChoice")
                ChoiceMode = ChoiceMode.Single;
            else if (mode == "multipleChoice")
                ChoiceMode = ChoiceMode.Multiple;
            int entries = attrs == null ? 0 : attrs.GetAttributeResourceValue(XmlAttributeSet.AndroidNamespace, "entries", 0);
            if (entries != 0)
                Adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1, Resources.GetStringArray(entries));
        }

        protected AbsListView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override IListAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                var old = _adapter as BaseAdapter;
                if (old != null)
                    old.DataSetChanged -= OnDataSetChanged;
                _adapter = value;
                var adapter = value as BaseAdapter;
                if (adapter != null)
                    adapter.DataSetChanged += OnDataSetChanged;
                _checked.Clear();
                OnDataSetChanged(this, EventArgs.Empty);
            }
        }

        public virtual ChoiceMode ChoiceMode { get; set; }

        public bool TextFilterEnabled { get; set; }

        public bool FastScrollEnabled { get; set; }

        public bool SmoothScrollbarEnabled { get; set; }

        public virtual int CheckedItemPosition
        {
            get
            {
                if (ChoiceMode != ChoiceMode.Single)
                    return InvalidPosition;
                foreach (KeyValuePair<int, bool> item in _checked)
                {
                    if (item.Value)
                        return item.Key;
                }
                return InvalidPosition;
            }
        }

        public int CheckedItemCount
        {
            get { return _checked.Count(c => c.Value); }
        }

        public int HeaderViewsCount
        {
            get { return _headers.Count; }
        }

        public int FooterViewsCount
        {
            get { return _footers.Count; }
        }

        /// <summary>
        /// Every row counts as visible in this stub: the first is always 0 and the last Count - 1,
        /// where Android gives only the rows on screen.
        /// </summary>
        public int FirstVisiblePosition
        {
            get { return 0; }
        }

        public int LastVisiblePosition
        {
            get { return Count - 1; }
        }

        public virtual void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None)
                return;
            if (ChoiceMode == ChoiceMode.Single && value)
                _checked.Clear();
            _checked[position] = value;
            var checkable = RowAt(position) as ICheckable;
            if (checkable != null)
                checkable.Checked = value;
        }

        public bool IsItemChecked(int position)
        {
            bool value;
            return _checked.TryGetValue(position, out value) && value;
        }

        public void ClearChoices()
        {
            _checked.Clear();
        }

        public void AddHeaderView(View v)
        {
            _headers.Add(v);
            Rebuild();
        }

        /// <summary>
        /// The data and isSelectable arguments are dropped here; Android keeps them for the
        /// header's entry in its wrapped adapter.
        /// </summary>
        public void AddHeaderView(View v, Java.Lang.Object data, bool isSelectable)
        {
            AddHeaderView(v);
        }

        public void AddFooterView(View v)
        {
            _footers.Add(v);
            Rebuild();
        }

        public bool RemoveHeaderView(View v)
        {
            bool removed = _headers.Remove(v);
            Rebuild();
            return removed;
        }

        public bool RemoveFooterView(View v)
        {
            bool removed = _footers.Remove(v);
            Rebuild();
            return removed;
        }

        /// <summary>
        /// Does nothing here; Android scrolls the list to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        public void SetSelectionFromTop(int position, int y)
        {
            // y is ignored here; Android places the item y pixels from the list's top.
            SetSelection(position);
        }

        public void InvalidateViews()
        {
            Rebuild();
        }

        /// <summary>Row views are built when the list's children are first asked for after a change.</summary>
        internal override IEnumerable<View> Children()
        {
            EnsureRows();
            return base.Children();
        }

        internal override View RowAt(int position)
        {
            EnsureRows();
            // Positions here count adapter items only; on Android header views take the first
            // positions, so an item's position there is HeaderViewsCount higher.
            return position >= 0 && position < _rows.Count ? _rows[position] : null;
        }

        /// <summary>A tap on row position: the checked state for choice lists, then ItemClick.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Single)
                SetItemChecked(position, true);
            else if (ChoiceMode == ChoiceMode.Multiple)
                SetItemChecked(position, !IsItemChecked(position));
            return base.PerformItemClick(view, position, id);
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            Rebuild();
            UpdateEmptyStatus();
        }

        private void Rebuild()
        {
            _rows = null;
        }

        /// <summary>Asks the adapter for every row (reusing the old row of the same type as convertView, as a list recycles rows).</summary>
        private void EnsureRows()
        {
            if (_rows != null)
                return;
            List<View> old = base.Children().ToList();
            _rows = new List<View>();
            foreach (View child in old)
                RemoveView(child);
            foreach (View header in _headers)
                AddView(header);
            int count = _adapter == null ? 0 : _adapter.Count;
            for (int position = 0; position < count; position++)
            {
                View convert = null;
                int index = position + _headers.Count;
                if (index < old.Count && !_headers.Contains(old[index]) && !_footers.Contains(old[index]) && _adapter.ViewTypeCount == 1)
                    convert = old[index];
                View row = _adapter.GetView(position, convert, this);
                if (row.ParentView != null)
                    row.ParentView.RemoveView(row);
                _rows.Add(row);
                AddView(row);
                var checkable = row as ICheckable;
                if (checkable != null && ChoiceMode != ChoiceMode.None)
                    checkable.Checked = IsItemChecked(position);
            }
            foreach (View footer in _footers)
                AddView(footer);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyleAttr is dropped here, so no style from it is applied as Android would.
        /// </summary>
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ListView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Android.Graphics.Drawables.Drawable Divider { get; set; }

        public int DividerHeight { get; set; }

        public bool ItemsCanFocus { get; set; }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            NumColumns = attrs == null ? 1 : attrs.GetAttributeIntValue(XmlAttributeSet.AndroidNamespace, "numColumns", 1);
        }

        public GridView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int NumColumns { get; set; } = 1;

        public void SetNumColumns(int numColumns)
        {
            NumColumns = numColumns;
        }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        private ISpinnerAdapter _adapter;
        private View _selectedView;

        protected AbsSpinner(Context context) : base(context)
        {
        }

        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            int entries = attrs == null ? 0 : attrs.GetAttributeResourceValue(XmlAttributeSet.AndroidNamespace, "entries", 0);
            if (entries != 0)
            {
                var adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, Resources.GetStringArray(entries));
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                Adapter = adapter;
            }
        }

        protected AbsSpinner(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>A new adapter selects its first item (or nothing when it is empty).</summary>
        public override ISpinnerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                var old = _adapter as BaseAdapter;
                if (old != null)
                    old.DataSetChanged -= OnDataSetChanged;
                _adapter = value;
                var adapter = value as BaseAdapter;
                if (adapter != null)
                    adapter.DataSetChanged += OnDataSetChanged;
                _selectedView = null;
                SelectPosition(value != null && value.Count > 0 ? 0 : InvalidPosition);
            }
        }

        public override void SetSelection(int position)
        {
            _selectedView = null;
            SelectPosition(position);
        }

        public void SetSelection(int position, bool animate)
        {
            SetSelection(position);
        }

        /// <summary>The spinner shows the selected item's row; it is its only child.</summary>
        internal override IEnumerable<View> Children()
        {
            View selected = SelectedView;
            return selected == null ? Enumerable.Empty<View>() : new[] { selected };
        }

        public override View SelectedView
        {
            get
            {
                int position = SelectedItemPosition;
                if (position == InvalidPosition || _adapter == null || position >= _adapter.Count)
                    return null;
                if (_selectedView == null)
                    _selectedView = _adapter.GetView(position, null, this);
                return _selectedView;
            }
        }

        /// <summary>A row view of any item, for the host to read the items.</summary>
        internal override View RowAt(int position)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count)
                return null;
            return position == SelectedItemPosition ? SelectedView : _adapter.GetDropDownView(position, null, this);
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            _selectedView = null;
            if (SelectedItemPosition == InvalidPosition && Count > 0)
                SelectPosition(0);
            else if (SelectedItemPosition >= Count)
                SelectPosition(Count > 0 ? Count - 1 : InvalidPosition);
        }
    }

    /// <summary>
    /// Android's Spinner throws a RuntimeException from setOnItemClickListener; this stub takes a
    /// click listener like any AdapterView.
    /// </summary>
    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Prompt = attrs == null ? null : Resources.Resolve(attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "prompt"));
        }

        /// <summary>
        /// defStyleAttr is dropped here as well.
        /// </summary>
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public Spinner(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Prompt { get; set; }

        public void SetPromptId(int promptId)
        {
            Prompt = Context.GetString(promptId);
        }

        public override bool PerformClick()
        {
            // Android's Spinner shows its item popup when no click listener handled the click and
            // then returns true; this stub only returns the base result.
            return base.PerformClick();
        }
    }
}
