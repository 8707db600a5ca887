/*
 * A frame layout that inflates the chart result layout into itself and carries a fiber number and
 * result that callers set.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;

namespace Gemini.Views.TestResult
{
	using GemResult = Models.Result;

	public class ResultView :FrameLayout
	{
		public long Fiber { get; set;}
		public GemResult Result { get; set; }

		public ResultView(Activity activity) : base(activity)
		{
			activity.LayoutInflater.Inflate (Resource.Layout.TestResultChartResultView, this, true);
		}
	}
}
