/*
 * Swipe row for a test setup that shows its name and wires the base row-click and swipe-delete
 * handling.
 */
using Android.Views;
using Android.Widget;
using Gemini.Views;

namespace Gemini.Adapters
{
	public class TestSetupViewHolder : BaseSwipeRecycleViewHolder
	{
		public TextView TestSetupName { get; private set; }

		public TestSetupViewHolder(View itemView) : base(itemView)
		{
			InitView(itemView);
		}

        protected void InitView(View itemView)
        {
	        ContainerView = itemView.FindViewById(Resource.Id.linearLayout_TestSetupContainer);
			SwipeDeleteAction = itemView.FindViewById<ImageView>(Resource.Id.deleteActionView);
			SwipeLayout = itemView.FindViewById<SwipeLayout>(Resource.Id.swipeLayout_id);
			TestSetupName = itemView.FindViewById<TextView>(Resource.Id.textView_testSetupName);
			// Called after the views are found, because the base skips null views; no edit action
			// is assigned in this row.
			SetHandlers();

        }
	}
}
