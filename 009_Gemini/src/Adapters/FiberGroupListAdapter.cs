/*
 * Binds fiber group items into FibergroupListViewHolder rows and turns row positions into
 * item-level events. Each bind registers callbacks that point to adapter methods, and these read
 * _items only when a click happens. The event therefore carries whatever item sits at that
 * position in the current list, even after UpdateData has swapped the list. A row whose item has
 * test setups shows one run button for each test type it contains. A row without test setups shows
 * a single generic run-test button instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight;
using Gemini.Models.Constants;
using Gemini.ObservableObjects;

namespace Gemini.Adapters
{
	public class FiberGroupListAdapter : RecyclerView.Adapter, IAdapterItemSelected<FiberGroupObservableObject>, ISwipeActions<FiberGroupObservableObject>
	{
		public override int ItemCount => _items.Count;

		private IList<FiberGroupObservableObject> _items;

		public event EventHandler<FiberGroupObservableObject> ItemSelected;
		public event EventHandler<FiberGroupObservableObject> EditItemClicked;
		public event EventHandler<FiberGroupObservableObject> DeleteItemClicked;
		public event EventHandler<FiberGroupObservableObject> TestResultsClicked;
		public event EventHandler<RunTestEventArgs> RunTest;

        public FiberGroupListAdapter(IList<FiberGroupObservableObject> fiberGroups)
		{
			// A null list is replaced by an empty one, so ItemCount and indexing never touch null.
			_items = fiberGroups ?? new List<FiberGroupObservableObject>();
		}

        public void UpdateData(IList<FiberGroupObservableObject> fiberGroups)
        {
            _items = fiberGroups ?? new List<FiberGroupObservableObject>();
            // Without this call RecyclerView would keep showing rows bound to the old list.
            NotifyDataSetChanged();
        }

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			if (holder is FibergroupListViewHolder viewHolder)
			{
				var item = _items[position];
				viewHolder.FiberGroupName.Text = item.Name;

                // Picks between the per-type buttons and the generic run button; exactly one of
                // the two groups is visible.
                if (item.TestSetups.Any())
                {
                    // Each type button appears only when the item has that test type, e.g. HasOlts
                    // true and HasEfi false shows OLTS but hides EFI.
                    viewHolder.RunOltsBtn.Visibility = item.HasOlts ? ViewStates.Visible : ViewStates.Gone;
                    viewHolder.RunCertBtn.Visibility = item.HasCert ? ViewStates.Visible : ViewStates.Gone;
                    viewHolder.RunEfiBtn.Visibility = item.HasEfi ? ViewStates.Visible : ViewStates.Gone;
                    viewHolder.ActionsViewHolder.Visibility = ViewStates.Visible;
                    viewHolder.RunTestBtn.Visibility = ViewStates.Gone;
                }
                else
                {
                    viewHolder.RunTestBtn.Visibility = ViewStates.Visible;
                    viewHolder.ActionsViewHolder.Visibility = ViewStates.Gone;
                }

                // Holders are recycled across positions, so the listeners are set on every bind;
                // they resolve the item from the position given at click time.
                viewHolder.SetOnDeleteSwipeListener(RaiseDeleteItemClicked);
				viewHolder.SetOnEditSwipeListener(RaiseEditItemClicked);
				viewHolder.SetOnClickListener(OnItemClicked);
                viewHolder.SetOnStartTestListener(RaiseRunTestClicked);
                viewHolder.SetTestResultsListener(RaiseTestResultClicked);

                // The progress bar receives pass, fail and total counts from the item.
                viewHolder.ResultProgressBar.SetProgress(item.ProgressPass, item.ProgressFail, item.ProgressTotal);

                // A recycled holder may have been left swiped open on another item, so it is
                // closed before it is shown again.
                viewHolder.SwipeLayout.Close(false, false);
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.fiber_group_list_item_view, parent, false);
			var holder = new FibergroupListViewHolder(view);
			// New holders start with the swipe layout closed.
			holder.SwipeLayout.Close(false, false);
			return holder;
		}

        private void OnItemClicked(int position)
		{
			ItemSelected?.Invoke(this, _items[position]);
		}

        private void RaiseTestResultClicked(int position)
        {
            TestResultsClicked?.Invoke(this, _items[position]);
        }

		private void RaiseDeleteItemClicked(int position)
		{
			DeleteItemClicked?.Invoke(this, _items[position]);
		}

		private void RaiseEditItemClicked(int position)
		{
			EditItemClicked?.Invoke(this, _items[position]);
		}

		private void RaiseRunTestClicked(int position, TestType testType)
		{
			// testType comes from the button pressed; the generic run button passes null.
			RunTest?.Invoke(this, new RunTestEventArgs(_items[position], testType));
		}
	}
}
