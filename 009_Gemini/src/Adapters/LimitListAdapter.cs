/*
 * Binds limit items into LimitViewHolder rows, showing each name and turning row clicks and swipe
 * actions into item events. The callbacks are lambdas that index _items with the position reported
 * at click time. Every bind closes the swipe layout so a recycled row never appears already open.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight;
using Gemini.ObservableObjects;

namespace Gemini.Adapters
{
	public class LimitListAdapter : RecyclerView.Adapter, IAdapterItemSelected<LimitObservableObject>, ISwipeActions<LimitObservableObject>
	{
		private readonly IList<LimitObservableObject> _items;

		public LimitListAdapter(IList<LimitObservableObject> items)
		{
			// The list is held by reference, so changes to it show up in ItemCount and later
			// binds.
			_items = items;
		}

		public override int ItemCount => _items.Count;
		public event EventHandler<LimitObservableObject> ItemSelected;
		public event EventHandler<LimitObservableObject> EditItemClicked;
		public event EventHandler<LimitObservableObject> DeleteItemClicked;

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
            if (holder is LimitViewHolder viewHolder){
                viewHolder.LimitName.Text = _items[position].Name;
				// p is the holder's AdapterPosition at click time, not the position captured
				// during this bind.
				viewHolder.SetOnClickListener(p => ItemSelected?.Invoke(this, _items[p]));
                viewHolder.SetOnDeleteSwipeListener(p => DeleteItemClicked?.Invoke(this, _items[p]));
				viewHolder.SetOnEditSwipeListener(p => EditItemClicked?.Invoke(this, _items[p]));
				// Closes a recycled row that may still be swiped open from its previous item.
				viewHolder.SwipeLayout.Close(false, false);
			}	
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.limit_list_item_view, parent, false);
			var holder = new LimitViewHolder(view);
			holder.SwipeLayout.Close(false, false);
			return holder;
		}
	}
}
