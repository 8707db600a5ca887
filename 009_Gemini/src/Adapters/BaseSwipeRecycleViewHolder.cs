/*
 * Base view holder for RecyclerView rows that swipe open to show delete and edit actions. A
 * subclass assigns SwipeLayout, ContainerView and the action views from its layout, then calls
 * SetHandlers to attach the click handlers. The adapter supplies position callbacks through the
 * three Set...Listener methods, and each click passes the holder's current AdapterPosition to the
 * matching callback. A tap on the row while it is swiped open closes it and does not select the
 * item.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Gemini.Views;

namespace Gemini.Adapters
{
    public abstract class BaseSwipeRecycleViewHolder : RecyclerView.ViewHolder 
    {
        public SwipeLayout SwipeLayout { get; protected set; }
        public View ContainerView { get; protected set; }
        public ImageView SwipeDeleteAction { get; protected set; }
        public ImageView SwipeEditAction { get; protected set; }

        protected Action<int> _swipeDeleteActionClicked;
        protected Action<int> _swipeEditActionClicked;
        protected Action<int> _itemClicked;

        protected BaseSwipeRecycleViewHolder(View itemView) : base(itemView)
        {
        }

        public void SetOnDeleteSwipeListener(Action<int> deleteListener)
        {
            _swipeDeleteActionClicked = deleteListener;
        }

        public void SetOnEditSwipeListener(Action<int> editListener)
        {
            _swipeEditActionClicked = editListener;
        }

        public void SetOnClickListener(Action<int> clickListener)
        {
            _itemClicked = clickListener;
        }

        protected virtual void SetHandlers()
        {
            if (ContainerView != null){
                // Removing the handler before adding it means a repeated SetHandlers call still
                // leaves exactly one handler per view.
                ContainerView.Click -= ItemView_Click;
                ContainerView.Click += ItemView_Click;
            }

            if (SwipeDeleteAction != null){
                SwipeDeleteAction.Click -= SwipeDeleteAction_Clicked;
                SwipeDeleteAction.Click += SwipeDeleteAction_Clicked;
            }

            if (SwipeEditAction != null){
                SwipeEditAction.Click -= SwipeEditAction_Clicked;
                SwipeEditAction.Click += SwipeEditAction_Clicked;
            }
        }

        protected void ItemView_Click(object sender, EventArgs e)
        {
            // SwipeLayout must be assigned by the subclass before the row can be clicked.
            if (SwipeLayout.GetOpenStatus() == SwipeLayout.Status.Close)
            {
                // AdapterPosition is negative (RecyclerView.NoPosition) while the holder is
                // detached or its position is pending, so such clicks are dropped.
                if (AdapterPosition >= 0){
                    _itemClicked?.Invoke(AdapterPosition);
                }
            }
            else
            {
                SwipeLayout.Close(true, false);
            }
        }

        protected void SwipeEditAction_Clicked(object sender, EventArgs e)
        {
            // The same negative-position guard applies to both swipe actions.
            if (AdapterPosition >= 0){
                _swipeEditActionClicked?.Invoke(AdapterPosition);
            }
        }

        protected void SwipeDeleteAction_Clicked(object sender, EventArgs e)
        {
            if (AdapterPosition >= 0){
                _swipeDeleteActionClicked?.Invoke(AdapterPosition);
            }
        }
    }
}
