/*
 * Binds test setup names into TestSetupViewHolder rows. It forwards row clicks as ItemSelected and
 * swipe deletes as DeleteItemClicked, each carrying the item at the clicked position.
 * EditItemClicked is declared, but no edit listener is registered during binding.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight;
using Gemini.ObservableObjects;

namespace Gemini.Adapters
{
	public class TestSetupListAdapter : RecyclerView.Adapter, IAdapterItemSelected<TestSetupObservableObject>, ISwipeActions<TestSetupObservableObject>
	{
		private readonly IList<TestSetupObservableObject> _items;

		public TestSetupListAdapter(IList<TestSetupObservableObject> items)
		{
			// A null list becomes an empty one, so ItemCount starts at 0.
			_items = items ?? new List<TestSetupObservableObject>();
		}

		public override int ItemCount => _items.Count;

		public event EventHandler<TestSetupObservableObject> ItemSelected;
		public event EventHandler<TestSetupObservableObject> EditItemClicked;
		public event EventHandler<TestSetupObservableObject> DeleteItemClicked;

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (holder is TestSetupViewHolder viewHolder)
			{
				viewHolder.TestSetupName.Text = _items[position].Name;
                // These adapter methods index _items with the position reported at click time, so
                // recycled holders need no per-item state.
                viewHolder.SetOnClickListener(OnItemSelected);
				viewHolder.SetOnDeleteSwipeListener(OnItemDeleted);
				// Closes a recycled row that may still be swiped open from another item.
				viewHolder.SwipeLayout.Close(false,false);
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.test_setup_list_item_view, parent, false);
			var holder = new TestSetupViewHolder(view);
			holder.SwipeLayout.Close(false, false);
			return holder;
		}

		private void OnItemSelected(int position)
		{
			ItemSelected?.Invoke(this, _items[position]);
		}

		private void OnItemDeleted(int position)
		{
			DeleteItemClicked?.Invoke(this, _items[position]);
		}
	}
}
