// Stands in for Mono.Android's Android.Widget.CursorAdapter (a list's rows are the rows of a cursor: each row's
// view is made by NewView and filled by BindView with the cursor moved to that row), SimpleCursorAdapter's
// converter interface and IFilterQueryProvider.
using Android.Content;
using Android.Database;
using Android.Views;

namespace Android.Widget
{
    public abstract class CursorAdapter : BaseAdapter
    {
        private readonly Context _context;
        private ICursor _cursor;
        private int _rowIdColumn;

        /// <summary>The cursor must have an "_id" column, as on Android.</summary>
        protected CursorAdapter(Context context, ICursor c)
        {
            _context = context;
            _cursor = c;
            _rowIdColumn = c == null ? -1 : c.GetColumnIndexOrThrow("_id");
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        public override int Count
        {
            get { return _cursor == null ? 0 : _cursor.Count; }
        }

        /// <summary>The cursor itself, moved to the row.</summary>
        public override Java.Lang.Object GetItem(int position)
        {
            if (_cursor == null)
                return null;
            _cursor.MoveToPosition(position);
            return JavaHolder.Wrap(_cursor);
        }

        /// <summary>The row's "_id".</summary>
        public override long GetItemId(int position)
        {
            if (_cursor == null || !_cursor.MoveToPosition(position))
                return 0;
            return _cursor.GetLong(_rowIdColumn);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (_cursor == null)
                throw new Java.Lang.IllegalStateException("this should only be called when the cursor is valid");
            if (!_cursor.MoveToPosition(position))
                throw new Java.Lang.IllegalStateException("couldn't move cursor to position " + position);
            View view = convertView ?? NewView(_context, _cursor, parent);
            BindView(view, _context, _cursor);
            return view;
        }

        public abstract View NewView(Context context, ICursor cursor, ViewGroup parent);

        public abstract void BindView(View view, Context context, ICursor cursor);

        /// <summary>Shows the new cursor's rows and hands back the old cursor, unclosed (null when the cursor is the same).</summary>
        public virtual ICursor SwapCursor(ICursor newCursor)
        {
            if (newCursor == _cursor)
                return null;
            ICursor old = _cursor;
            _cursor = newCursor;
            _rowIdColumn = newCursor == null ? -1 : newCursor.GetColumnIndexOrThrow("_id");
            if (newCursor != null)
                NotifyDataSetChanged();
            else
                NotifyDataSetInvalidated();
            return old;
        }
    }

    /// <summary>Shows a cursor's columns in a row layout's views; the app only implements its converter, so no more of it is here.</summary>
    public abstract class SimpleCursorAdapter : CursorAdapter
    {
        private SimpleCursorAdapter() : base(null, null)
        {
        }

        public interface ICursorToStringConverter : Android.Runtime.IJavaObject
        {
            Java.Lang.ICharSequence ConvertToStringFormatted(ICursor cursor);
        }
    }

    public interface IFilterQueryProvider : Android.Runtime.IJavaObject
    {
        ICursor RunQuery(Java.Lang.ICharSequence constraint);
    }
}
