/*
 * Card view that inflates the mpo_olts_test_result_card layout into itself and keeps references to
 * its fiber range and instructions text, its test limit details list, its result progress bar and
 * its details button. Every constructor runs the same setup, so the card is complete whether it is
 * built in code or from XML. ShowDetails and Result are public and settable, so the owner can
 * attach handlers to the button and keep the card's data.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using LANLADOR.Foundation.Common;

namespace Gemini.Views.TestResult
{
	public class MpoOltsTestResultCardView : RelativeLayout
	{
		public Result Result { get; set; }
		public ImageButton ShowDetails { get; set; }
		TextView _fiberRange;
		LinearLayout _testLimitDetails;
		ResultProgressBar _resultProgressBar;
		TextView _fiberInstructions;

		public MpoOltsTestResultCardView(Context context) : base(context)
		{
			Initialize(context);
		}

		public MpoOltsTestResultCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public MpoOltsTestResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		private void Initialize(Context context)
		{
			// Attaching to this view (last argument true) makes the inflated layout a child of the
			// card, so every FindViewById below searches that layout.
			LayoutInflater.From(context).Inflate(Resource.Layout.mpo_olts_test_result_card, this, true);
			_fiberRange = FindViewById<TextView>(Resource.Id.fiber_range);
			_testLimitDetails = FindViewById<LinearLayout>(Resource.Id.test_limit_details);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.result_progress_bar);
			_fiberInstructions = FindViewById<TextView>(Resource.Id.fiber_instructions);
			ShowDetails = FindViewById<ImageButton>(Resource.Id.show_details);
		}
	}
}
