/*
 * Shows a fiber range, an instruction and a pass/fail progress bar for a fiber group under test.
 * Each result passed in is checked against an optional limit and added to running pass and fail
 * totals kept on the instance. Those totals are never reset in this class, so one instance counts
 * every result it receives. ProgressUpdate reads the FiberGroup property as well as its parameter,
 * so that property must be set before the call.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Android.Graphics;

namespace Gemini.Playground
{
	public class RemoteMpoFiberCounterAndInstruction : RelativeLayout
	{
		public TextView FiberRange;
		public TextView FiberInstruction;
		public Gemini.Views.ResultProgressBar ResultProgressBar;
		/// <summary>
		/// Running counts shared by every call to CalculatePassFailUpdate.
		/// </summary>
		private int _passedCurrentTest;
		private int _failedCurrentTest;
		public FiberGroup FiberGroup { get; set; }

		public RemoteMpoFiberCounterAndInstruction (Context context) : base (context) {
			Initialize(context);
		}

		public RemoteMpoFiberCounterAndInstruction (Context context, IAttributeSet attrs) : base (context, attrs)  {
			Initialize(context);
		}

		public RemoteMpoFiberCounterAndInstruction (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) {
			Initialize(context);
		}

		/// <summary>
		/// Shown when no MPO is selected; the bar animates to zero passed and zero failed out of a
		/// total of one.
		/// </summary>
		public void EmptyState(){
			FiberRange.Text = this.Context.GetString (Resource.String.no_mpo_is_selected);
			FiberInstruction.Text = this.Context.GetString (Resource.String.plugin_panel_of_cassettes_and_scan_again);
			ResultProgressBar.AnimateProgress (Tuple.Create (0, 0, 1));
		}


		private void Initialize(Context context){
			LayoutInflater.From (context).Inflate (Resource.Layout.remote_playground_mpo_fiber_counter, this, true);

			FiberRange = FindViewById<TextView> (Resource.Id.remote_mpo_fibercounter);
			ResultProgressBar = FindViewById<Gemini.Views.ResultProgressBar> (Resource.Id.result_progress_bar);
			FiberInstruction = FindViewById<TextView> (Resource.Id.mpo_instruction);
		}

		/// <summary>
		/// Counts every result, then labels the range from the last one. With no results, the bar
		/// shows zero of one and the texts keep their previous values.
		/// </summary>
		private void ShowCurrentMpoResults(FiberGroup fiberGroup, List<Result> results, Limit limit){
			Tuple<int, int, int> passFailTotal = Tuple.Create(0 , 0, 1);

			if (results != null && results.Count > 0) {
				results.ForEach (result => passFailTotal = CalculatePassFailUpdate(fiberGroup, result, limit));

				Result lastResult = (Result)results [results.Count - 1];
				FiberRange.Text = string.Format (Resources.GetString (Resource.String.mpo_range), lastResult.Fiber, fiberGroup.EndFiber);
				FiberInstruction.Text = Resources.GetString (Resource.String.mpo_continue_test);
			}

			ResultProgressBar.AnimateProgress (passFailTotal);
		}

		private void EmptyStateOltsTestFragment(){
			FiberRange.Text = Resources.GetString(Resource.String.olts_mode_no_fiber_group_selected);
			FiberInstruction.Text = Resources.GetString(Resource.String.plugin_light_source_and_scan_again);
		}

		/// <summary>
		/// Example: with a null result, or a first result that has no loss measurements, both
		/// counts stay 0 and the empty OLTS texts are shown. The range texts change only while the
		/// result's fiber is within the end fiber of the FiberGroup property. Returns true as long
		/// as no failure has been counted.
		/// </summary>
		public bool ProgressUpdate(FiberGroup fiberGroup, Result results, Limit limit) {

			Tuple<int, int , int> passFailTotal = Tuple.Create(0 ,0 ,1);

			if (results != null) {
				passFailTotal = CalculatePassFailUpdate (fiberGroup, results, limit);
			}

			if(passFailTotal.Item1 + passFailTotal.Item2 == 0){
				EmptyStateOltsTestFragment ();
			} else if (results.Fiber <= FiberGroup.EndFiber) {


				FiberRange.Text = string.Format (Resources.GetString (Resource.String.mpo_range), results.Fiber, fiberGroup.EndFiber);
				FiberInstruction.Text = string.Format (Resources.GetString (Resource.String.fiber_number_results), results.Fiber);
			}
                

			ResultProgressBar.AnimateProgress(passFailTotal);

			return (passFailTotal.Item2 == 0);
		}

		/// <summary>
		/// A result without loss measurements changes nothing. With no limit, a measured result
		/// counts as a pass; with a limit, Limit.Passes decides pass or fail. Example: after three
		/// passes and one fail in a 12-fiber group this returns (3, 1, 12).
		/// </summary>
		private Tuple<int, int, int> CalculatePassFailUpdate(FiberGroup fiberGroup, Result result, Limit limit)
		{
			var total = fiberGroup.FiberCount;
			if (result.Data != null && result.Data.LossMeasurements != null && result.Data.LossMeasurements.Count > 0)
			{
				var status = limit != null && limit.Passes(result.Data, fiberGroup);

				var isPass = limit == null || status;
				var isFail = limit != null && !status;

				_passedCurrentTest += isPass ? 1 : 0;
				_failedCurrentTest += isFail ? 1 : 0;
			}
			return Tuple.Create(_passedCurrentTest, _failedCurrentTest, (int)total);
		}

	}
}
