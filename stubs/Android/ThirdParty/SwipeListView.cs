// Stands in for the FortySevenDeg.SwipeListView binding: a list whose rows swipe open to a back view; a tap on a
// row's front view goes to the swipe listener (OnClickFrontView) as well as to ItemClick.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FortySevenDeg.SwipeListView
{
    public interface ISwipeListViewListener : Android.Runtime.IJavaObject
    {
        void OnClickFrontView(int position);
        void OnClickBackView(int position);
        void OnOpened(int position, bool toRight);
        void OnClosed(int position, bool fromRight);
    }

    public abstract class BaseSwipeListViewListener : Java.Lang.Object, ISwipeListViewListener
    {
        public virtual void OnClickFrontView(int position)
        {
        }

        public virtual void OnClickBackView(int position)
        {
        }

        public virtual void OnOpened(int position, bool toRight)
        {
        }

        public virtual void OnClosed(int position, bool fromRight)
        {
        }
    }

    public class SwipeListView : ListView
    {
        private ISwipeListViewListener _listener;

        public SwipeListView(Context context) : base(context)
        {
        }

        public SwipeListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetSwipeListViewListener(ISwipeListViewListener listener)
        {
            _listener = listener;
        }

        /// <summary>Closes the rows swiped open (none stay open here).</summary>
        public void CloseOpenedItems()
        {
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            bool handled = base.PerformItemClick(view, position, id);
            if (_listener == null)
                return handled;
            _listener.OnClickFrontView(position);
            return true;
        }
    }
}
