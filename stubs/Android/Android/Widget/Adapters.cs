// Stands in for Mono.Android's Android.Widget adapters (IAdapter, BaseAdapter, BaseAdapter<T>, ArrayAdapter,
// ArrayAdapter<T>): the items of a list and the row view of each; NotifyDataSetChanged tells the lists showing them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Adapters hold a list's items as .NET values and fill each row's TextView from the item's
    /// ToString. Each change to the items raises DataSetChanged, and the lists showing the adapter
    /// rebuild their rows.
    /// </summary>
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Raised by NotifyDataSetChanged and NotifyDataSetInvalidated: the lists showing this adapter rebuild their rows.</summary>
        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public virtual bool HasStableIds
        {
            get { return false; }
        }

        public virtual bool IsEmpty
        {
            get { return Count == 0; }
        }

        public virtual int ViewTypeCount
        {
            get { return 1; }
        }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position)
        {
            return 0;
        }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual bool AreAllItemsEnabled()
        {
            return true;
        }

        public virtual bool IsEnabled(int position)
        {
            return true;
        }

        public virtual void NotifyDataSetChanged()
        {
            if (DataSetChanged != null)
                DataSetChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// This stub raises the same DataSetChanged event as NotifyDataSetChanged. In Android,
        /// invalidation instead tells observers that the data is no longer valid, rather than
        /// changed.
        /// </summary>
        public virtual void NotifyDataSetInvalidated()
        {
            NotifyDataSetChanged();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaHolder.Wrap(this[position]);
        }
    }

    /// <summary>A .NET value handed out where Java wants an object (an adapter's item); ToString is the value's.</summary>
    public sealed class JavaHolder : Java.Lang.Object
    {
        private JavaHolder(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; private set; }

        public static Java.Lang.Object Wrap(object value)
        {
            if (value == null)
                return null;
            return value as Java.Lang.Object ?? (value is string ? new Java.Lang.String((string)value) : new JavaHolder(value));
        }

        public override string ToString()
        {
            return Convert.ToString(Instance);
        }
    }

    /// <summary>Rows from a layout (its TextView, or the one with textViewResourceId) showing each item's ToString.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        private readonly List<object> _items;
        private readonly int _resource;
        private readonly int _fieldId;
        private int _dropDownResource;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<object>())
        {
        }

        /// <summary>
        /// This stub copies the given items into a new list, so Add and Clear work and the caller's
        /// array or list is left untouched. Android wraps an array in a fixed-size list, where Add
        /// throws, and keeps a given list itself.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, Java.Lang.Object[] objects) : this(context, textViewResourceId, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<Java.Lang.Object> objects) : this(context, textViewResourceId, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IList objects) : this(context, textViewResourceId, 0, objects.Cast<object>().ToList())
        {
        }

        internal ArrayAdapter(Context context, int resource, int textViewResourceId, List<object> items)
        {
            Context = context;
            _resource = resource;
            _dropDownResource = resource;
            _fieldId = textViewResourceId;
            _items = items;
        }

        public Context Context { get; private set; }

        public override int Count
        {
            get { return _items.Count; }
        }

        /// <summary>The items as .NET values.</summary>
        internal List<object> Items
        {
            get { return _items; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return JavaHolder.Wrap(_items[position]);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void Add(Java.Lang.Object @object)
        {
            _items.Add(@object);
            NotifyDataSetChanged();
        }

        public void AddAll(System.Collections.ICollection collection)
        {
            _items.AddRange(collection.Cast<object>());
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            _items.Clear();
            NotifyDataSetChanged();
        }

        public void SetDropDownViewResource(int resource)
        {
            _dropDownResource = resource;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return Row(position, convertView, parent, _resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return Row(position, convertView, parent, _dropDownResource);
        }

        private View Row(int position, View convertView, ViewGroup parent, int resource)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            TextView text = _fieldId == 0 ? view as TextView : view.FindViewById<TextView>(_fieldId);
            if (text == null)
                throw new Java.Lang.RuntimeException("ArrayAdapter requires the resource ID to be a TextView");
            object item = _items[position];
            // A null item shows the text "null" in this stub, where Android's ArrayAdapter calls
            // ToString on it and throws.
            text.Text = item == null ? "null" : item.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, objects.Cast<object>().ToList())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects.Cast<object>().ToList())
        {
        }

        public new T GetItem(int position)
        {
            return (T)Items[position];
        }

        public int GetPosition(T item)
        {
            return Items.IndexOf(item);
        }

        public void Add(T @object)
        {
            Items.Add(@object);
            NotifyDataSetChanged();
        }

        public void AddAll(ICollection<T> collection)
        {
            Items.AddRange(collection.Cast<object>());
            NotifyDataSetChanged();
        }

        public void Insert(T @object, int index)
        {
            Items.Insert(index, @object);
            NotifyDataSetChanged();
        }

        public void Remove(T @object)
        {
            Items.Remove(@object);
            NotifyDataSetChanged();
        }
    }
}
