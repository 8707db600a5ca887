/*
 * Fills a card with a result's fiber number and length, hands the readings to the loss table, and
 * animates a progress bar with the pass or fail outcome. The length text turns red when a limit
 * rejects the length, and the method reports whether no failure was found.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Result = Gemini.Models.Result;
using TestType = Gemini.Models.Constants.TestType;

namespace Gemini.Views.TestResult
{
	public class OltsTestFullResultCardView : RelativeLayout
	{
		public OltsTestFullResultCardView(Context context) : base(context) { Initialize(context); }
		public OltsTestFullResultCardView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }
		public OltsTestFullResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

		private const double EPSILON = 0.001;

		private TextView _fiberLength;
		private TextView _fiberNumber;

		private OltsTestResultTable _lossReadingsTableView;
		private ResultProgressBar _resultProgressBar;

		private void Initialize(Context context)
		{
			var inflater = LayoutInflater.From(context);
			inflater.Inflate(Resource.Layout.OltsTestFullResultCardView, this, true);

			_fiberNumber = FindViewById<TextView>(Resource.Id.OltsTestFullResultCardViewFiberNumber);
			_fiberLength = FindViewById<TextView>(Resource.Id.OltsTestFullResultCardViewFiberLength);
			_lossReadingsTableView = FindViewById<OltsTestResultTable>(Resource.Id.OltsTestFullResultCardViewLossReadings);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.OltsTestFullResultCardViewResultProgressBar);
		}

		/// <summary>
		/// Shows the fiber number, length, loss and ORL readings and the pass/fail progress of a result
		/// </summary>
		/// <param name="fiberGroup">Fiber group of the result</param>
		/// <param name="result">Result to show</param>
		/// <param name="limit">Loss limit</param>
		/// <param name="orlLimit">ORL limit</param>
		/// <returns>True if no fails are detected</returns>
		public bool Show(FiberGroup fiberGroup, Result result, Limit limit, Limit orlLimit)
		{
			// double.MinValue marks a missing length; it also reaches the table, where the limit
			// checks receive it.
			double length = result.Data != null && result.Data.LengthMeasurement != null ? result.Data.LengthMeasurement.Length : double.MinValue;
			bool hasLossMeasurements = result.Data != null && result.Data.LossMeasurements != null && result.Data.LossMeasurements.Count > 0;
			bool hasORLMeasurements = result.Data != null && result.Data.ORLLossMeasurements != null && result.Data.ORLLossMeasurements.Count > 0;
			TestType tType = null;

			_fiberNumber.Text = result.Fiber.ToString();
			// A missing length shows "...", a negative one "--", and otherwise whole meters; for
			// example, 12.6 shows "13 m".
			_fiberLength.Text = Math.Abs(length - double.MinValue) < EPSILON ? "..." : length < 0 ? "--" : string.Format("{0:F0} m", result.Data.LengthMeasurement.Length);

			// Default status when there are no readings: nothing passed and nothing failed, so the
			// method returns true.
			Tuple<int, int, int> progressBarStatus = Tuple.Create(0, 0, 1);
			int fiberLengthColor = Resource.Color.success_green;

			if (fiberGroup.HasLossTestSetup())
			{
				// The test type of the first loss setup labels the table rows; it stays null
				// without a loss setup.
				tType = fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss()).Type;
			}

			_lossReadingsTableView.ShowForLossAndOrOrl(result.Data, limit, length, fiberGroup, tType, orlLimit);

			if (hasLossMeasurements || hasORLMeasurements)
			{
				//NOT confirm length to pass, so display Red!
				fiberLengthColor = limit == null || limit.PassesLength(length) ? Resource.Color.success_green : Resource.Color.test_error_red;

				//Calculate the progress given the result and limit
				bool testPassed = (limit == null || limit.Passes(result.Data, fiberGroup))
					&& (orlLimit == null || orlLimit.Passes(result.Data, fiberGroup));
				// A pass gives (1, 0, 1) and a fail (0, 1, 1); both the loss and ORL limits must
				// pass, and a missing limit counts as passing.
				progressBarStatus = Tuple.Create(testPassed ? 1 : 0, testPassed ? 0 : 1, 1);
			}

			_fiberLength.SetTextColor(Context.Resources.GetColor(fiberLengthColor));
			_resultProgressBar.AnimateProgress(progressBarStatus);

			return progressBarStatus.Item2 == 0; //Apply green color if no fails are detected
		}
	}
}
