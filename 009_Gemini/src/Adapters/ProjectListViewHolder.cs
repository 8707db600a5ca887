/*
 * Swipe row for a project showing its name and a result progress bar. The constructor finds all
 * views, including both the delete and edit actions, before it wires the base click handling.
 */
using Android.Views;
using Android.Widget;
using Gemini.Views;

namespace Gemini.Adapters
{
    public class ProjectListViewHolder : BaseSwipeRecycleViewHolder
    {
		public TextView ProjectName { get; private set; }
		public ResultProgressBar ResultProgressBar { get; private set; }

		public ProjectListViewHolder(View itemView) : base(itemView)
		{
			ContainerView = itemView.FindViewById(Resource.Id.linearLayout_projectContainer);
			ProjectName = itemView.FindViewById<TextView>(Resource.Id.textView_projectName);
			ResultProgressBar = itemView.FindViewById<ResultProgressBar>(Resource.Id.result_progressBar_projectList);
			SwipeLayout = itemView.FindViewById<SwipeLayout>(Resource.Id.swipeLayout_id);
			SwipeDeleteAction = itemView.FindViewById<ImageView>(Resource.Id.deleteActionView);
			SwipeEditAction = itemView.FindViewById<ImageView>(Resource.Id.editActionView);
			// Called last, so the base sees the container and both action views already assigned.
			SetHandlers();
		}

		/// <summary>
		/// Adds no handlers of its own; the row uses only the base wiring.
		/// </summary>
		protected override void SetHandlers()
		{
			base.SetHandlers();
		}
	}
}
