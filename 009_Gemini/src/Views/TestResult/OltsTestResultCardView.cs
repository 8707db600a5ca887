/*
 * Result card for one fiber that shows the fiber number, its measured length, a loss and ORL
 * table, and a pass or fail progress bar. Show stores the fiber group, result and both limits,
 * formats the length, fills the table, and decides pass or fail from the limits, returning true
 * when nothing failed. The stored fields are also read by a click handler on the inner layout,
 * which opens a ResultsCardDialogFragment with the same data. Reset clears the texts and table
 * between results, and Dispose releases the stored references once.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gemini.Adapters;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using LANLADOR.Foundation.Common;
using Gemini.Models.Constants;

namespace Gemini.Views.TestResult
{
	public class OltsTestResultCardView : RelativeLayout
	{
		/// <summary>
		/// Tolerance for comparing a length or loss with the double.MinValue marker that means no
		/// value.
		/// </summary>
		private const double EPSILON = 0.001;
		private TextView _fiberLengthTextView;
		private TextView _fiberNumberTextView;
		private ImageView _disconnectedIcon;
		private ImageView _connectedIcon;
		private ResultProgressBar _resultProgressBar;
		private OltsCardResultTable _lossReadingsTableView;
		private RelativeLayout _cardInnerLayout;

		private FiberGroup _fiberGroup;
		private Result _result;
		private Limit _limit;
		private Limit _orlLimit;

		/// <summary>
		/// Set on the first Dispose so that later calls return at once.
		/// </summary>
		private volatile bool _isDisposed;


		/// <summary>
		/// True only when the inner layout exists and its Tag equals "form_factor_regular".
		/// </summary>
		private bool IsRegularFormFactor => _cardInnerLayout != null && "form_factor_regular".Equals(_cardInnerLayout.Tag);

		public OltsTestResultCardView(Context context) : base(context)
		{
			Initialize(context);
		}
		public OltsTestResultCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);

		}
		public OltsTestResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		private void Initialize(Context context)
		{
			LayoutInflater.From(context).Inflate(Resource.Layout.olts_test_result, this, true);
			_fiberNumberTextView = FindViewById<TextView>(Resource.Id.fiber_number);
			_fiberLengthTextView = FindViewById<TextView>(Resource.Id.fiber_length);
			_disconnectedIcon = FindViewById<ImageView>(Resource.Id.result_disconnected_icon);
			_connectedIcon = FindViewById<ImageView>(Resource.Id.result_connected_icon);
			_lossReadingsTableView = FindViewById<OltsCardResultTable>(Resource.Id.olts_test_result_table);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.result_progress_bar);
			_cardInnerLayout = FindViewById<RelativeLayout>(Resource.Id.card_result_inner);

			// The click handler needs an Activity for its FragmentManager, so cards created with
			// any other context get no handler.
			var activity = context as Android.App.Activity;
			if (activity != null)
			{
				_cardInnerLayout.Click += (sender, e) =>
				{
					// Clicks before the first Show call find no data and do nothing.
					if (_fiberGroup == null || _result == null)
						return;

					var fr = new ResultsCardDialogFragment();

					fr.SetData(_fiberGroup, _result, _limit, _orlLimit);
					fr.Show(activity.FragmentManager, "card_result_dialog");
				};
			}

			SetConnectionStatus(false);
		}

		public void Reset()
		{
			_fiberNumberTextView.Text = "";
			_fiberLengthTextView.Text = "";
			_lossReadingsTableView.RemoveCurrentRows();
			// Progress tuple (0, 0, 1): no passes and no failures; Show uses the same default when
			// there are no readings.
			_resultProgressBar.AnimateProgress(Tuple.Create(0, 0, 1));
		}

		public bool Show(FiberGroup fiberGroup, Result result, Limit limit, bool connected, Limit orlLimit = null)
		{
			_fiberGroup = fiberGroup;
			_result = result;
			_limit = limit;
			_orlLimit = orlLimit;

			// double.MinValue marks a missing length measurement, and the text below shows "..."
			// for it.
			var length = (result.Data != null && result.Data.LengthMeasurement != null) ? result.Data.LengthMeasurement.Length : double.MinValue;
			var hasLoss = result.Data != null && result.Data.LossMeasurements != null && result.Data.LossMeasurements.Count > 0;
			var hasORL = result.Data != null && result.Data.ORLLossMeasurements != null && result.Data.ORLLossMeasurements.Count > 0;
			TestType testType = null;

			int currentThread = System.Threading.Thread.CurrentThread.ManagedThreadId; 
			// "none" is logged when there is no loss reading; otherwise the first reading's
			// main-to-remote loss is logged.
			string loss = (hasLoss) ? _result.Data.LossMeasurements[0].MainToRemoteLoss.ToString() : "none";

			var dt = DateTime.Now;
			// Timing log with the thread id, the loss, the milliseconds since DateTime.MinValue,
			// and the formatted local time.
			Android.Util.Log.Info("TURBO_TIMING", $"OltsTestResultCardView.Show/{currentThread} loss {loss}|{(dt - DateTime.MinValue).TotalMilliseconds}|{dt.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

			_fiberNumberTextView.Text = result.Fiber.ToString();
			// No measurement shows "...", a negative length shows "--", and otherwise whole meters
			// are shown, for example 123.6 becomes "124 m".
			_fiberLengthTextView.Text = (Math.Abs(length - double.MinValue) < EPSILON) ? "..." : (length < 0) ? "--" : string.Format("{0:F0} m", result.Data.LengthMeasurement.Length);
			SetConnectionStatus(connected);

			Tuple<int, int, int> percentageTuple = Tuple.Create(0, 0, 1);

			int fiberLengthTextColor = Resource.Color.gray;
			if (fiberGroup.HasLossTestSetup())
			{
				// testType stays null unless the group has a loss setup, and in that case it is
				// the type of the first loss setup.
				testType = fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss()).Type;
			}

			_lossReadingsTableView.ShowForLossAndOrOrl(result.Data, limit, length, fiberGroup, testType, orlLimit);

			// The length color and the verdict change only when there are loss or ORL readings;
			// without them the length stays gray and the card counts as not failed.
			if (hasLoss || hasORL)
			{
				// A null limit counts as passing, so the length turns red only when a limit exists
				// and rejects it.
				fiberLengthTextColor = ((limit == null) || limit.PassesLength(length)) ? Resource.Color.gray : Resource.Color.error_red;

				var hasPassed = ((limit == null) || limit.Passes(result.Data, fiberGroup));
				if (orlLimit != null)
				{
					// When an ORL limit is given, both limits must pass.
					hasPassed &= orlLimit.Passes(result.Data, fiberGroup);
				}

				// Exactly one of passed and failed is 1, so the bar shows a single pass or a
				// single fail.
				var passed = (hasPassed ? 1 : 0);
				var failed = (hasPassed ? 0 : 1);

				percentageTuple = Tuple.Create(passed, failed, 1);

			}

			_fiberLengthTextView.SetTextColor(Context.Resources.GetColor(fiberLengthTextColor));

			_resultProgressBar.AnimateProgress(percentageTuple);
			// Returns true when the failed count is 0, which is also the case when there are no
			// readings.
			return (percentageTuple.Item2 == 0);
		}

		public void SetConnectionStatus(bool connected)
		{
			_connectedIcon.Visibility = ViewStates.Gone;
			_disconnectedIcon.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// While a test runs, the connected icon plays the twinkle_fast animation; when the test
		/// stops, the animation is cleared.
		/// </summary>
		public void SetTestRunning(bool running)
		{
			_resultProgressBar.SetRunning(running);
			if (running)
			{
				var anim = AnimationUtils.LoadAnimation(Context, Resource.Animator.twinkle_fast);
				_connectedIcon.StartAnimation(anim);
			}
			else
			{
				_connectedIcon.ClearAnimation();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Dispose can be called more than once, and only the first call releases anything.
			if (_isDisposed)
				return;

			_isDisposed = true;

			if (disposing)
			{
				try
				{
					// Dropping these references means later calls on a disposed card will find
					// these fields null.
					_fiberGroup = null;
					_result = null;
					_limit = null;
					_lossReadingsTableView = null;

					_cardInnerLayout = null;
					_resultProgressBar = null;

					Logger.GetLogger().Log("OltsTestResultCardView Successfully disposed!");
				}
				catch (Exception e)
				{
					Logger.GetLogger().Log("Error while disposing OltsTestResultCardView.. {0}", e.Message);
				}
			}
			GC.SuppressFinalize(this);
			base.Dispose(disposing);
		}

	}
}
