// Stands in for the support library's Android.Support.V7.Widget RecyclerView and LinearLayoutManager: the list has
// its adapter create and bind a view holder for each item (the rows are its children, rebuilt on the main looper,
// as after Android's layout pass, when the adapter is set or notifies a change); a tap on a row is the row view's
// own click.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private List<ViewHolder> _holders;
        private bool _layoutPosted;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        public RecyclerView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public LayoutManager GetLayoutManager()
        {
            return CurrentLayoutManager;
        }

        internal LayoutManager CurrentLayoutManager { get; private set; }

        public Adapter GetAdapter()
        {
            return _adapter;
        }

        public bool HasFixedSize { get; private set; }

        public void SetHasFixedSize(bool hasFixedSize)
        {
            HasFixedSize = hasFixedSize;
        }

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            // The layout manager is only stored and rows are made without it; the support
            // library's RecyclerView lays out no rows while none is set.
            CurrentLayoutManager = layout;
        }

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Changed -= OnChanged;
            _adapter = adapter;
            if (adapter != null)
                adapter.Changed += OnChanged;
            _holders = null;
            PostLayout();
        }

        /// <summary>
        /// Does nothing, as does SmoothScrollToPosition, since every row is already a child; the
        /// support library scrolls through the layout manager.
        /// </summary>
        public void ScrollToPosition(int position)
        {
        }

        public void SmoothScrollToPosition(int position)
        {
        }

        /// <summary>For the host: the view holder of the row at position, or null.</summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            EnsureRows();
            return position >= 0 && position < _holders.Count ? _holders[position] : null;
        }

        public int GetChildAdapterPosition(View child)
        {
            EnsureRows();
            return _holders.FindIndex(h => h.ItemView == child);
        }

        internal override IEnumerable<View> Children()
        {
            EnsureRows();
            return base.Children();
        }

        private void OnChanged(object sender, EventArgs e)
        {
            _holders = null;
            PostLayout();
        }

        private void PostLayout()
        {
            if (_layoutPosted)
                return;
            _layoutPosted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                _layoutPosted = false;
                if (InLayout)
                    EnsureRows();
            });
        }

        internal override void OnLayoutPass()
        {
            EnsureRows();
        }

        /// <summary>One holder per item: created for its view type (reusing the old holder of that position when the type matches) and bound.</summary>
        private void EnsureRows()
        {
            if (_holders != null)
                return;
            List<ViewHolder> old = _holders ?? new List<ViewHolder>();
            foreach (View child in base.Children().ToList())
                RemoveView(child);
            var oldByView = OldHolders;
            _holders = new List<ViewHolder>();
            int count = _adapter == null ? 0 : _adapter.ItemCount;
            // A holder is made and bound for every item, not only the visible ones as in the
            // support library, which also reuses holders from a pool by view type.
            for (int position = 0; position < count; position++)
            {
                int type = _adapter.GetItemViewType(position);
                ViewHolder holder = position < oldByView.Count && oldByView[position].ItemViewType == type ? oldByView[position] : null;
                if (holder == null)
                {
                    holder = _adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                }
                holder.Owner = this;
                holder.Position = position;
                _adapter.OnBindViewHolder(holder, position);
                _holders.Add(holder);
                if (holder.ItemView.ParentView != null)
                    holder.ItemView.ParentView.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
            OldHolders = _holders;
        }

        private List<ViewHolder> OldHolders { get; set; } = new List<ViewHolder>();

        public abstract class Adapter : Java.Lang.Object
        {
            internal event EventHandler Changed;

            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual long GetItemId(int position)
            {
                return -1;
            }

            public bool HasStableIds { get; set; }

            public void NotifyDataSetChanged()
            {
                Raise();
            }

            public void NotifyItemChanged(int position)
            {
                Raise();
            }

            public void NotifyItemInserted(int position)
            {
                Raise();
            }

            public void NotifyItemRemoved(int position)
            {
                Raise();
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount)
            {
                Raise();
            }

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
                Raise();
            }

            public void NotifyItemRangeRemoved(int positionStart, int itemCount)
            {
                Raise();
            }

            public void NotifyItemMoved(int fromPosition, int toPosition)
            {
                Raise();
            }

            /// <summary>
            /// Every notify method, whatever its position or range, rebuilds all rows; the support
            /// library rebinds only the items named and animates the change.
            /// </summary>
            private void Raise()
            {
                if (Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; private set; }

            internal RecyclerView Owner { get; set; }
            internal int Position { get; set; } = -1;

            public int ItemViewType { get; internal set; }

            /// <summary>The holder's position in the adapter, -1 while it is not bound to one.</summary>
            public int AdapterPosition
            {
                get { return Owner == null ? -1 : Position; }
            }

            public int LayoutPosition
            {
                get { return Position; }
            }

            public long ItemId
            {
                // GetItemId is called whether or not HasStableIds is set; in the support library
                // the id is kept at bind time only with stable ids, and is -1 otherwise.
                get { return Owner == null || Owner._adapter == null || Position < 0 ? -1 : Owner._adapter.GetItemId(Position); }
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
    }
}
