/*
 * Swipe row holder for the fiber group list. It looks up its views, wires the base row and
 * swipe-action clicks, and adds handlers for the run-test buttons and the results button. Each
 * handler passes the row's AdapterPosition, plus a test type for run buttons, to a listener that
 * the adapter set during binding. InitView runs from the constructor and assigns the base class's
 * view properties before SetHandlers, because the base version skips any view that is still null.
 */
using System;
using Android.Views;
using Android.Widget;
using Gemini.Models.Constants;
using Gemini.Views;

namespace Gemini.Adapters
{
	public class FibergroupListViewHolder : BaseSwipeRecycleViewHolder
	{
		/// <summary>
		/// Receives the position and the chosen test type; FiberGroupListAdapter wraps both into
		/// RunTestEventArgs.
		/// </summary>
		private Action<int, TestType> _startTestListener;
		private Action<int> _seeTestRestultsListener;

		public TextView FiberGroupName { get; private set; }
		public Button RunTestBtn { get; private set; }
		public Button RunOltsBtn { get; private set; }
		public Button RunCertBtn { get; private set; }
		public Button RunEfiBtn { get; private set; }
		public Button ResultsBtn { get; private set; }
		public LinearLayout ActionsViewHolder { get; set; }
		public ResultProgressBar ResultProgressBar { get; set; }

		public FibergroupListViewHolder(View itemView) : base(itemView)
		{
			InitView(itemView);
		}

		public void SetOnStartTestListener(Action<int, TestType> startTestListener)
		{
			_startTestListener = startTestListener;
		}

		public void SetTestResultsListener(Action<int> seeTestRestults)
		{
			_seeTestRestultsListener = seeTestRestults;
		}

		protected void InitView(View itemView)
		{
			ContainerView = itemView.FindViewById(Resource.Id.linearLayout_fiberGroupContainer);
			SwipeDeleteAction = itemView.FindViewById<ImageView>(Resource.Id.deleteActionView);
			SwipeEditAction = itemView.FindViewById<ImageView>(Resource.Id.editActionView);
			SwipeLayout = itemView.FindViewById<SwipeLayout>(Resource.Id.swipeLayout_id);
			FiberGroupName = itemView.FindViewById<TextView>(Resource.Id.textView_fiberGroupName);
			RunTestBtn = itemView.FindViewById<Button>(Resource.Id.button_runSetup);
			RunOltsBtn = itemView.FindViewById<Button>(Resource.Id.button_oltsTest);
			RunCertBtn = itemView.FindViewById<Button>(Resource.Id.button_CertificationTest);
			RunEfiBtn = itemView.FindViewById<Button>(Resource.Id.button_EFITest);
			ResultsBtn = itemView.FindViewById<Button>(Resource.Id.button_testResult);
            ResultProgressBar = itemView.FindViewById<ResultProgressBar>(Resource.Id.result_progressBar);
			ActionsViewHolder = itemView.FindViewById<LinearLayout>(Resource.Id.linearLayout_actions);
			// Must come after every FindViewById above, since both the base and this override read
			// the assigned views.
			SetHandlers();
		}

		protected override void SetHandlers(){
			base.SetHandlers();
			// SetHandlers is only called once, from InitView, so these plain subscriptions attach
			// one handler per button; these buttons must exist in the layout, as they are not
			// null-checked.
			RunTestBtn.Click += RunTestBtn_Click;
			RunOltsBtn.Click += RunOltsBtn_Click;
			RunEfiBtn.Click += RunEfiBtn_Click;
			RunCertBtn.Click += RunCertBtn_Click;
			ResultsBtn.Click += ResultsBtn_Click;
		}

		private void ResultsBtn_Click(object sender, EventArgs e)
		{
			// Negative AdapterPosition means the holder is not bound to a current position, so the
			// click is ignored.
			if(AdapterPosition >= 0){
				_seeTestRestultsListener?.Invoke(AdapterPosition);
			}
		}

		private void RunCertBtn_Click(object sender, EventArgs e)
		{
			if(AdapterPosition >= 0){
				// Each type-specific button maps to a fixed TestType value.
				_startTestListener?.Invoke(AdapterPosition, TestType.CERTIFICATION);
			}
		}

		private void RunEfiBtn_Click(object sender, EventArgs e)
		{
			if(AdapterPosition >= 0){
				_startTestListener?.Invoke(AdapterPosition, TestType.EFI);
			}
		}

		private void RunOltsBtn_Click(object sender, EventArgs e)
		{
			if(AdapterPosition >= 0){
				_startTestListener?.Invoke(AdapterPosition, TestType.OLTS);
			}
		}

		private void RunTestBtn_Click(object sender, EventArgs e)
		{
			if(AdapterPosition >= 0){
				// null means no specific test type; the adapter shows this button only for groups
				// without test setups.
				_startTestListener?.Invoke(AdapterPosition, null);
			}
		}
	}
}
