/*
 * Table view that lists loss and ORL readings one row per wavelength, with cells formatted
 * according to sentinel values. ShowForLossAndOrOrl first removes every row after the first, adds
 * one placeholder row when there are no readings, and otherwise interleaves each loss row with the
 * ORL row at the same index. The row builders pass limits, the fiber length and the fiber group to
 * Limit.PassesLoss, which decides whether a cell is drawn red. Wavelength -1 prints "...", -2
 * prints a blank cell in the labeled and ORL rows, and double.MinValue as a loss prints "...".
 * Cells are inflated from two layouts and given equal weight, so the columns share the row width.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;

namespace Gemini.Views.TestResult {

	public class OltsTestResultTable : FrameLayout {

		/// <summary>
		/// Tolerance for recognizing the double.MinValue marker that means a loss value is missing.
		/// </summary>
		private const double EPSILON = 0.001;
		protected internal TableLayout _lossReadingTableView;


		public OltsTestResultTable (Context context) : base(context){
			Initialize ();
		}

		public OltsTestResultTable(Context context, IAttributeSet attrs) :base(context, attrs){
			Initialize ();
		}

		public OltsTestResultTable(Context context, IAttributeSet attrs, int defStyle) :base(context, attrs, defStyle){
			Initialize ();
		}

		private void Initialize()
		{
			LayoutInflater.From (this.Context).Inflate (Resource.Layout.olts_test_result_table, this, true);
			_lossReadingTableView = FindViewById<TableLayout>(Resource.Id.loss_reading_table);
			// The loss_value and loss_length text views are found in the inflated layout and
			// aligned left.
			FindViewById<TextView>(Resource.Id.loss_value).Gravity = GravityFlags.Left;
			FindViewById<TextView>(Resource.Id.loss_length).Gravity = GravityFlags.Left;
		}

		/// <summary>
		/// The CERTIFICATION and OLTS types each set a row label; any other type, including null,
		/// leaves the label null, and loss rows then get no label cell.
		/// </summary>
		public void ShowForLossAndOrOrl(ResultData resultData, Limit limit, double length, FiberGroup fiberGroup, TestType type, Limit orlLimit) {
			RemoveCurrentRows();

			var lossMeasurements = resultData.LossMeasurements;
			var orlLossMeasurements = resultData.ORLLossMeasurements;
			string rowTitle = null;

			if(type == TestType.CERTIFICATION) {
				rowTitle = this.Resources.GetString(Resource.String.olts);
			}
			else if (type == TestType.OLTS) {
				rowTitle = this.Resources.GetString(Resource.String.olts_title);
			}

			// When neither list has readings, a single placeholder row is the whole table.
			if (CreateEmptyRow(resultData)) {
				return;
			}

			if(lossMeasurements == null && orlLossMeasurements == null) {
				return;
			}

			// The loop runs to the longer list's length, so with 2 loss and 3 ORL readings it runs
			// 3 times, and the third pass adds only an ORL row.
			int maxMeasurementRows = 0;
			if(lossMeasurements != null) {
				maxMeasurementRows = lossMeasurements.Count;
			}

			if(orlLossMeasurements != null && orlLossMeasurements.Count > maxMeasurementRows) {
				maxMeasurementRows = orlLossMeasurements.Count;
			}

			for(int i = 0; i < maxMeasurementRows; i++) {
				// Only the first row added for an index shows the wavelength; a following ORL row
				// at the same index gets a blank wavelength cell.
				bool printTestType = true;
				if(lossMeasurements != null) {
					if(i < lossMeasurements.Count) {
						_lossReadingTableView.AddView (CreateLabeledLossRow(lossMeasurements[i], limit, length, fiberGroup, rowTitle, printTestType));
						printTestType = false;
					}
				}
				if(orlLossMeasurements != null) {
					if(i < orlLossMeasurements.Count) {
						//there was no label added to the above row, preempt printing wavelength
						_lossReadingTableView.AddView (CreateLabeledOrlRow(orlLossMeasurements [i], orlLimit, length, fiberGroup, printTestType));
					}
				}
			}
		}


		/// <summary>
		/// Adds a row of three "..." cells (wavelength -1, both losses double.MinValue) when
		/// neither the loss list nor the ORL list has entries, and returns whether it did.
		/// </summary>
		protected internal virtual bool CreateEmptyRow(ResultData resultData) {
			var shouldCreateEmptyRow = !(resultData.LossMeasurements != null && resultData.LossMeasurements.Count > 0) && !(resultData.ORLLossMeasurements != null && resultData.ORLLossMeasurements.Count > 0);
			if (shouldCreateEmptyRow) {
				_lossReadingTableView.AddView (CreateRow (-1, double.MinValue, false, double.MinValue, false));
			}
			return shouldCreateEmptyRow;
		}


		private void RemoveCurrentLossAndOrORLRows() {
			while (_lossReadingTableView.ChildCount > 1)
			{
				_lossReadingTableView.RemoveViewAt(1);
			}
		}

		/// <summary>
		/// Removes every child after the first, so the table's first row survives and the method
		/// can be called before each refill.
		/// </summary>
		private void RemoveCurrentRows() {
			while (_lossReadingTableView.ChildCount > 1)
			{
				_lossReadingTableView.RemoveViewAt(1);
			}
		}




		private bool CreateEmptyRow(List<LossMeasurement> lossMeasurements) {
			bool hasLoss = lossMeasurements != null && lossMeasurements.Count > 0;

			if (!hasLoss) {
				_lossReadingTableView.AddView (CreateRow (-1, double.MinValue, false, double.MinValue, false));
			}
			return !hasLoss;
		}



		protected internal virtual bool CreateEmptyRowForOltsAndOrOrl(ResultData resultData) {
			bool hasLoss = resultData.LossMeasurements != null && resultData.LossMeasurements.Count > 0;
			bool hasOrl = resultData.ORLLossMeasurements != null && resultData.ORLLossMeasurements.Count > 0;
			bool shouldCreateEmptyRow = !hasLoss && !hasOrl;


			if (shouldCreateEmptyRow) {
				_lossReadingTableView.AddView (CreateRow (-1, double.MinValue, false, double.MinValue, false));
			}
			return shouldCreateEmptyRow;
		}

		/// <summary>
		/// Converts a null measurement to the missing-value markers and builds an unlabeled row
		/// with no failure marks.
		/// </summary>
		private TableRow CreateOltsRow (LossMeasurement lossMeasurement)
		{
			var wavelength = (lossMeasurement != null) ? lossMeasurement.Wavelength : long.MinValue;
			var mainLoss = (lossMeasurement != null) ? lossMeasurement.MainToRemoteLoss : double.MinValue;
			var remoteLoss = (lossMeasurement != null) ? lossMeasurement.RemoteToMainLoss : double.MinValue;

			return CreateRow (wavelength, mainLoss, false, remoteLoss, false);
		}


		/// <summary>
		/// Each value starts at its missing marker and is replaced only when the reading holds a
		/// real value. The remote direction is read only for bidirectional groups. A cell fails
		/// when a limit exists and PassesLoss returns false for that value at this length and
		/// wavelength.
		/// </summary>
		private TableRow CreateLabeledLossRow(LossMeasurement lossMeasurement, Limit limit, double length, FiberGroup fiberGroup, string rowLabel = null, bool printWavelength = false)
		{
			long wavelength = -1;
			double mainLoss = double.MinValue;
			double remoteLoss = double.MinValue;
			bool mainFailed = false;
			bool remoteFailed = false;

			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}
				// A main loss within EPSILON of double.MinValue is treated as missing and is not
				// checked against the limit.
				if (Math.Abs(lossMeasurement.MainToRemoteLoss - double.MinValue) > EPSILON)
				{
					mainLoss = lossMeasurement.MainToRemoteLoss;
					if (limit != null)
					{
						mainFailed = limit.PassesLoss(length, wavelength, mainLoss, fiberGroup) == false;
					}

				}
				if (fiberGroup.IsBidirectionalTest() && Math.Abs(lossMeasurement.RemoteToMainLoss - double.MinValue) > EPSILON)
				{
					remoteLoss = lossMeasurement.RemoteToMainLoss;
					if (limit != null)
					{
						remoteFailed = limit.PassesLoss(length, wavelength, remoteLoss, fiberGroup) == false;
					}
				}
			}
			// Setting -2 last blanks the wavelength cell even when the reading supplied a
			// wavelength.
			if (!printWavelength)
			{
				wavelength = -2;
			}

			return CreateLabeledRow(wavelength, mainLoss, mainFailed, remoteLoss, remoteFailed, fiberGroup.IsBidirectionalTest(), rowLabel);
		}

		/// <summary>
		/// Builds the ORL row: a value fails when the reading reports it negative or the ORL limit
		/// rejects it, and neither test runs without an ORL limit. The remote value is read only
		/// for bidirectional groups.
		/// </summary>
		protected internal virtual TableRow CreateLabeledOrlRow(ORLLossMeasurement lossMeasurement, Limit orlLimit, double length, FiberGroup fiberGroup, bool printWavelength = false)
		{
			long wavelength = -1;
			double mainLoss = double.MinValue;
			double remoteLoss = double.MinValue;
			var mainFailed = false;
			var remoteFailed = false;
			if (!printWavelength)
			{
				wavelength = -2;
			}


			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}
				if (Math.Abs(lossMeasurement.MainToRemoteORLLoss - double.MinValue) > EPSILON)
				{
					mainLoss = lossMeasurement.MainToRemoteORLLoss;
					if (orlLimit != null)
					{
						bool passed = orlLimit.PassesLoss(length, wavelength, mainLoss, fiberGroup);
						mainFailed = lossMeasurement.IsMainLossNegative() || (orlLimit != null && !passed);
					}


				}

				if (fiberGroup.IsBidirectionalTest() && Math.Abs(lossMeasurement.RemoteToMainORLLoss - double.MinValue) > EPSILON)
				{
					remoteLoss = lossMeasurement.RemoteToMainORLLoss;
					if (orlLimit != null)
					{
						bool passed = orlLimit.PassesLoss(length, wavelength, remoteLoss, fiberGroup);
						remoteFailed = lossMeasurement.IsRemoteLossNegative() || (orlLimit != null && !passed);
					}
				}
			}
			// Set again after the reading block because that block may have replaced the earlier
			// -2 with the real wavelength.
			if (!printWavelength)
			{
				wavelength = -2;
			}

			return CreateORLRow(wavelength, mainLoss, mainFailed, remoteLoss, remoteFailed, fiberGroup.IsBidirectionalTest());
		}


		/// <summary>
		/// Works like the labeled loss row but always shows the wavelength and builds a plain
		/// three-column row with no label.
		/// </summary>
		private TableRow CreateCertRow(LossMeasurement lossMeasurement, Limit limit, double length, FiberGroup fiberGroup)
		{
			long wavelength = -1;
			double mainLoss = double.MinValue;
			double remoteLoss = double.MinValue;
			bool mainFailed = false;
			bool remoteFailed = false;

			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}
				if (Math.Abs(lossMeasurement.MainToRemoteLoss - double.MinValue) > EPSILON)
				{
					mainLoss = lossMeasurement.MainToRemoteLoss;
					if (limit != null)
					{
						mainFailed = limit.PassesLoss(length, wavelength, mainLoss, fiberGroup) == false;
					}
				}

				if (fiberGroup.IsBidirectionalTest() && Math.Abs(lossMeasurement.RemoteToMainLoss - double.MinValue) > EPSILON)
				{
					remoteLoss = lossMeasurement.RemoteToMainLoss;
					if (limit != null)
					{
						remoteFailed = limit.PassesLoss(length, wavelength, remoteLoss, fiberGroup) == false;
					}
				}
			}
			return CreateRow(wavelength, mainLoss, mainFailed, remoteLoss, remoteFailed);
		}

		/// <summary>
		/// Columns are wavelength, main loss, remote loss and an optional label. A negative loss
		/// keeps its value and gets a " ?" suffix, for example -0.123 becomes "-0.12 ?". A one-way
		/// test shows "--" in the remote column, and an empty label adds no fourth cell.
		/// </summary>
		protected internal virtual TableRow CreateLabeledRow (long wavelength, double main, bool mainFailed, double remote, bool remoteFailed, bool bidirectional, string label)
		{
			TableRow row = new TableRow (this.Context);

			if (wavelength != -2) {
				if (wavelength > 0) {
					row.AddView (CreateTableCell (string.Format ("{0}", wavelength), false));
				} else {
					row.AddView (CreateTableCell ("...", false));
				}
			} else {
				row.AddView (CreateTableCell ("   ", false));
			}

			if (Math.Abs (main - double.MinValue) < EPSILON) {
				row.AddView (CreateTableCell ("...", mainFailed));
			} else {
				if (main >= 0) {
					row.AddView (CreateTableCell (string.Format ("{0:F2}", main), mainFailed));
				} else {
					row.AddView (CreateTableCell (string.Format ("{0:F2} ?", main), mainFailed));
				}
			}

			if (!bidirectional) {
				row.AddView (CreateTableCell ("--", remoteFailed));
			} else {
				if (Math.Abs (remote - double.MinValue) < EPSILON) {
					row.AddView (CreateTableCell ("...", remoteFailed));
				} else {
					if (remote >= 0) {
						row.AddView (CreateTableCell (string.Format ("{0:F2}", remote), remoteFailed));
					} else {
						row.AddView (CreateTableCell (string.Format ("{0:F2} ?", remote), remoteFailed));
					}
				}
			}

			//Add test label
			if(!string.IsNullOrEmpty(label)) {
				row.AddView(CreateTableCellForTestType(string.Format(" {0}", label)));
			}

			return row;
		}

		/// <summary>
		/// ORL values use one decimal and exact equality with double.MinValue, unlike the
		/// two-decimal, tolerance-based loss rows. The row always ends with a cell holding the
		/// olts_asterisk string.
		/// </summary>
		protected internal virtual TableRow CreateORLRow(long wavelength, double main, bool mainFailed, double remote, bool remoteFailed, bool bidirectional)
		{
			TableRow row = new TableRow(this.Context);

			if (wavelength != -2)
			{
				if (wavelength > 0)
				{
					row.AddView(CreateTableCell(string.Format("{0}", wavelength), false));
				}
				else
				{
					row.AddView(CreateTableCell("...", false));
				}
			}
			else
			{
				row.AddView(CreateTableCell("   ", false));
			}

			row.AddView(CreateTableCell(object.Equals(main, double.MinValue) ? "..." : string.Format("{0:F1}", main), mainFailed));

			row.AddView(CreateTableCell(!bidirectional ? "--" :
										 (object.Equals(remote, double.MinValue) ? "..." : string.Format("{0:F1}", remote))
										 , remoteFailed));

			row.AddView(CreateTableCellForTestType(string.Format(" {0}", this.Resources.GetString(Resource.String.olts_asterisk))));
			return row;
		}

		/// <summary>
		/// In this row any wavelength of 0 or less, -2 included, prints "...", and a valid
		/// wavelength gets an " nm" suffix.
		/// </summary>
		private TableRow CreateRow(long wavelength, double main, bool mainFailed, double remote, bool remoteFailed)
		{
			TableRow row = new TableRow (this.Context);

			row.AddView(CreateTableCell(wavelength > 0 ? string.Format("{0} nm", wavelength) : "...", false));
			row.AddView(CreateTableCell((Math.Abs(main - double.MinValue) < EPSILON) ? "..." : (main >= 0 ? string.Format("{0:F2}", main) : string.Format("{0:F2} ?", main)), mainFailed));
			row.AddView(CreateTableCell((Math.Abs(remote - double.MinValue) < EPSILON) ? "..." : (remote >= 0 ? string.Format("{0:F2}", remote) : string.Format("{0:F2} ?", remote)), remoteFailed));

			return row;
		}

		public virtual TextView CreateTableCell(string text, bool failed) {
			// Inflating with this view as parent but without attaching lets the row add the cell
			// itself.
			TextView tv = (TextView) LayoutInflater.From (Context).Inflate (Resource.Layout.olts_test_result_loss_row, this, false);
			tv.Text = text;
			// Width 0 with weight 1 gives every cell in a row the same share of its width.
			tv.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1);
			if(failed) {
				tv.SetTextColor(Context.Resources.GetColor(Resource.Color.error_red));
			}
			return tv;
		}

		public virtual TextView CreateTableCellForTestType(string text)
		{
			TextView tv = (TextView)LayoutInflater.From(Context).Inflate(Resource.Layout.olts_test_result_test_type_row, this, false);
			tv.Text = text;
			tv.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1);
			return tv;
		}
	}
}
