/*
 * Swipe row for a single limit entry that shows the limit's name.
 */
using Android.Views;
using Android.Widget;
using Gemini.Views;

namespace Gemini.Adapters
{
	public class LimitViewHolder : BaseSwipeRecycleViewHolder
	{
		public TextView LimitName { get; private set; }

		public LimitViewHolder(View itemView) : base(itemView)
		{
			InitView(itemView);
		}

		private void InitView(View view)
		{
			SwipeLayout = view.FindViewById<SwipeLayout>(Resource.Id.swipeLayout_id);
			ContainerView = view.FindViewById<View>(Resource.Id.linearLayout_LimitContainer);
			SwipeDeleteAction = view.FindViewById<ImageView>(Resource.Id.deleteActionView);
			LimitName = view.FindViewById<TextView>(Resource.Id.textView_LimitItem);

			// Runs after the view lookups because the base skips null views; no edit action is
			// assigned, so only row clicks and delete are wired.
			SetHandlers();
		}
	}
}
