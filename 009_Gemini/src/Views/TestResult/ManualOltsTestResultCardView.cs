/*
 * Shows a manual OLTS result card with the measured fiber length, a progress bar and the loss
 * reading table. Show fills all three from one OLTSResult on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Devices;
using Gemini.Views.TestResult;
using System;

namespace Gemini.Views.TestResult
{
	public class ManualOltsTestResultCardView : RelativeLayout
	{
		TextView _fiberLength;
		OltsCardResultTable _lossReadings;
		ResultProgressBar _resultProgressBar;

		public ManualOltsTestResultCardView(Context context) : base(context)
		{
			Initialize(context);
		}

		public ManualOltsTestResultCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public ManualOltsTestResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		void Initialize(Context context)
		{
			LayoutInflater.From(context).Inflate(Resource.Layout.ManualOltsResult, this, true);

			var card = FindViewById<RelativeLayout>(Resource.Id.oltsCard);
			// Widens the card to 1.4 times its layout width, e.g. 200 px becomes 280. The special
			// sizes -1 and -2 truncate back to themselves (-1.4 becomes -1, -2.8 becomes -2).
			card.LayoutParameters.Width = (int)(card.LayoutParameters.Width * 1.4);

			_fiberLength = FindViewById<TextView>(Resource.Id.fiber_length);
			_lossReadings = FindViewById<OltsCardResultTable>(Resource.Id.loss_readings);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.olts_result_progressbar);
		}

		public void Show(OLTSResult result)
		{
			((Activity) Context).RunOnUiThread(() =>
				{
					// A positive length prints with two decimals and a metre sign, e.g. 12.5
					// becomes "12.50m"; zero or a negative length prints "--".
					_fiberLength.Text = result.LengthMeasurement.Length > 0 ? $"{result.LengthMeasurement.Length:F2}m" : "--";

					// The progress bar always gets (1, 0, 1), whatever the readings are.
					var progressParameters = Tuple.Create(1,
																					0,
																					1);

					_resultProgressBar.AnimateProgress(progressParameters);

					_lossReadings.ShowForOlts(result.LossMeasurements);
				});
		}
	}
}
