/*
 * Displays one referencing result as a card with the test method name, the fiber length, a
 * loss-readings table and an animated progress bar. Initialize binds the child views once, and
 * Reset clears progress for a new run. ShowIncrementalResult and ShowFinalResult fill the card
 * through the shared Show helper. InitTable must run before any result is shown, because the table
 * inflates its layout and assigns its table fields only there.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using LANLADOR.Foundation.Common;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.Views.Referencing
{
	public class ReferencingResultCardView : RelativeLayout
	{
		private TextView 		_fiberLength;
		private ReferencingResultTable _lossReadings;
		private ResultProgressBar 		_resultProgressBar;
		private TextView 		_resultStep;
		private View 			_resultStepSection;
		private TextView 		_testMethod;

		public ReferencingResultCardView (Context context) : base (context)
		{
			this.Initialize (context);
		}

		public ReferencingResultCardView (Context context, IAttributeSet attrs): base (context, attrs)
		{
			this.Initialize (context);
		}

		public ReferencingResultCardView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			this.Initialize (context);
		}

		private void Initialize(Context context)
		{
			LayoutInflater layoutInflater = LayoutInflater.From (context);
			layoutInflater.Inflate (Resource.Layout.ReferencingResultCard, this, true);

			_resultStepSection = this.FindViewById (Resource.Id.referencingResultViewStepSection);
			_resultStep = this.FindViewById<TextView>(Resource.Id.referencingResultViewStep);
			_testMethod = this.FindViewById<TextView> (Resource.Id.referencingResultViewTestMethod);
			_fiberLength = this.FindViewById<TextView> (Resource.Id.referencingResultViewFiberLength);
			_lossReadings = this.FindViewById<ReferencingResultTable> (Resource.Id.referencingResultViewLossReadings);
			_resultProgressBar = this.FindViewById<ResultProgressBar> (Resource.Id.referencingResultViewProgress);
			// This is set before InitTable is called, so the table's Initialize and its ORL row
			// builders already read it as false.
			_lossReadings.ShowRemoteORL = false;
		}

		public void Reset (ReferencingMethod referencingMethod)
		{
			this.SetReferencingMethod (referencingMethod);
			// This uses the same tuple shape that Show builds, with the first item 0 and the third
			// 1.
			Tuple<int, int, int> progress = new Tuple<int, int, int>(0,0,1);
			this._resultProgressBar.AnimateProgress (progress);
		}

		public void ShowFinalResult(OltsReferenceData refData)
		{
			this.SetReferencingMethod(refData.ReferencingMethod);
			// It passes 1 and 1 as the first and third tuple values, the same values an
			// incremental result gets on its last of one step.
			this.Show (refData,1,1);
		}

		public void ShowIncrementalResult(int resultsStep, int totalSteps, OltsReferenceData refData)
		{
			// The step section is only ever made visible here, so after an incremental result it
			// stays visible for later calls.
			this._resultStep.Text = resultsStep.ToString();
			this._resultStepSection.Visibility = ViewStates.Visible;
			this.Show (refData,resultsStep, totalSteps);
		}

		private void Show(OltsReferenceData refData, int progress, int total)
		{
			// It prints "N/A" when there is no length, otherwise two decimals with a metre suffix,
			// e.g. 12.3 becomes "12.30 m".
			this._fiberLength.Text = refData.GetLength () != null ? string.Format ("{0:F2} m", refData.GetLength ().Length) : "N/A";
			this._lossReadings.Show (refData.GetLosses ());
			Tuple<int, int, int> progression = new Tuple<int, int, int>(progress,0,total);
			this._resultProgressBar.AnimateProgress (progression);
		}
		
		private void SetReferencingMethod(ReferencingMethod referencingMethod)
		{
			this._testMethod.Text = referencingMethod.ToString ();
		}

		public void InitTable(OltsReferenceData reference)
		{
			_lossReadings.ShowForOltsAndOrOrl (reference);
		}
	}
}
