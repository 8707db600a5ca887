/*
 * Shows loss and ORL readings as rows of a table inflated from a layout, below a header row that
 * is kept across refreshes. Each public Show method first clears the old rows. It then adds either
 * one placeholder row when there is no data, or one row per measurement built by a Create method
 * that turns readings and limits into cell texts and fail flags. Missing values travel as
 * double.MinValue and print as "...", and a wavelength of -2 marks a row whose wavelength cell
 * stays blank. The combined loss and ORL views interleave rows by index, so each wavelength is
 * printed once.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Xamarin.Forms.Internals;
using Gemini.Models;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Gemini.Views.ViewPagerIndicator;
using TestType = Gemini.Models.Constants.TestType;

namespace Gemini.Views.TestResult
{
	public class OltsCardResultTable : FrameLayout
	{
		/// <summary>
		/// Tolerance for spotting the double.MinValue marker of a missing reading; any real reading
		/// differs from it by far more than this.
		/// </summary>
		private const double EPSILON = 0.001;

		public OltsCardResultTable(Context context) : base(context) { Initialize(); }
		public OltsCardResultTable(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
		public OltsCardResultTable(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

		/// <summary>
		/// Table holding the header row at index 0, followed by the data rows.
		/// </summary>
		private TableLayout _lossReadings;
		/// <summary>
		/// Header cell of the test type column; ShowForOlts hides it.
		/// </summary>
		private TextView _col4;
		/// <summary>
		/// When true, labeled rows get a fourth cell with the test type or ORL label; Initialize
		/// sets it to true.
		/// </summary>
		public bool ShowTestTypeValue { get; set; }

		private void Initialize()
		{
			var inflater = LayoutInflater.From(this.Context);
			// Attaches the inflated layout to this view so the lookups below find the table and
			// the header cell.
			inflater.Inflate(Resource.Layout.OltsTestResultTable, this, true);

			_lossReadings = FindViewById<TableLayout>(Resource.Id.LossReadings);
			_col4 = FindViewById<TextView>(Resource.Id.ColTestType);
			ShowTestTypeValue = true;
		}

		/// <summary>
		/// Shows the loss and ORL readings of a result, labeled with the test type
		/// </summary>
		/// <param name="resultData">Result data</param>
		/// <param name="limit">Loss limit</param>
		/// <param name="length">Fiber length</param>
		/// <param name="fiberGroup">Fiber group</param>
		/// <param name="type">Test type</param>
		/// <param name="orlLimit">ORL limit</param>
		public void ShowForLossAndOrOrl(ResultData resultData, Limit limit, double length, FiberGroup fiberGroup, TestType type, Limit orlLimit)
		{
			RemoveCurrentRows();

			List<LossMeasurement> lossMeasurements = resultData.LossMeasurements;
			List<ORLLossMeasurement> orlMeasurements = resultData.ORLLossMeasurements;

			// Label for loss rows; a type other than certification or OLTS leaves it null, so the
			// label cell shows only its leading space.
			string testTypeValue = null;

			if (type == TestType.CERTIFICATION)
			{
				testTypeValue = Resources.GetString(Resource.String.CertSummary);
			}
			else if (type == TestType.OLTS)
			{
				testTypeValue = Resources.GetString(Resource.String.OlptSummary);
			}


			// When neither list has items, a placeholder row is added and nothing else is shown.
			if (CreateEmptyRow(resultData))
			{
				return;
			}

			if (lossMeasurements == null && orlMeasurements == null)
			{
				return;
			}

			// Rows run to the longer of the two lists. For example, 2 loss and 3 ORL readings give
			// L0, O0, L1, O1, O2. O0 and O1 blank their wavelength because the loss row above
			// already printed it, while O2 prints its own.
			var rowsCount = 0;

			if (lossMeasurements != null)
			{
				rowsCount = lossMeasurements.Count;
			}

			if (orlMeasurements != null && orlMeasurements.Count > rowsCount)
			{
				rowsCount = orlMeasurements.Count;
			}

			for (var i = 0; i < rowsCount; i++)
			{
				var printWavelength = true;

				// The loss row goes first so it carries the wavelength for this index; clearing
				// printWavelength makes an ORL row at the same index blank its wavelength cell.
				if (lossMeasurements != null && i < lossMeasurements.Count)
				{
					// The fiber group decides whether the remote column shows a value or "--".
					_lossReadings.AddView(CreateLabeledLossRow(lossMeasurements[i], limit, length, fiberGroup, fiberGroup.IsBidirectionalTest(),
						testTypeValue, printWavelength));
					printWavelength = false;
				}

				if (orlMeasurements != null && i < orlMeasurements.Count)
				{
					_lossReadings.AddView(CreateLabeledOrlRow(orlMeasurements[i], printWavelength, orlLimit, fiberGroup, fiberGroup.IsBidirectionalTest())); ;
				}
			}
		}
		#region dashboard

		/// <summary>
		/// Removes all rows that have been added in _lossReadings.
		/// </summary>
		public void RemoveCurrentRows()
		{
			// We need to clean up all the rows (minus the headers)
			while (_lossReadings.ChildCount > 1)
			{
				// Index 0 is the header row, so removing at 1 repeatedly drops every data row and
				// keeps the header.
				_lossReadings.RemoveViewAt(1);
			}
		}

		/// <summary>
		/// Returns true, after adding a row of three "..." cells, when both the loss and ORL lists
		/// are null or empty; callers stop there.
		/// </summary>
		protected internal virtual bool CreateEmptyRow(ResultData resultData)
		{
			var success = (resultData.LossMeasurements != null && resultData.LossMeasurements.Count > 0 ||
				(resultData.ORLLossMeasurements != null && resultData.ORLLossMeasurements.Count > 0));

			// Create the empty row.
			if (!success)
			{
				_lossReadings.AddView(CreateRow(-1, double.MinValue, false, double.MinValue, false));
			}

			return !success;
		}

		protected internal virtual TableRow CreateLabeledOrlRow(ORLLossMeasurement orlLossMeasurement, bool printWavelength,
		                                                      Limit orlLimit, FiberGroup fiberGroup, bool bidirectional)
		{
				// Defaults stand for no reading: long.MinValue and double.MinValue print as "...",
				// and the fail flags stay off.
				long wavelength = long.MinValue;
				double main = double.MinValue;
				double remote = double.MinValue;
				var mainFailed = false;
				var remoteFailed = false;

				if (orlLossMeasurement != null)
				{
					wavelength = orlLossMeasurement.Wavelength;
					main = orlLossMeasurement.MainToRemoteORLLoss;
					remote = orlLossMeasurement.RemoteToMainORLLoss;

					// Fail flags are only set when an ORL limit is given. A negative reading
					// counts as failed; otherwise PassesLoss is asked with length 0 at this
					// wavelength.
					if (orlLimit != null)
					{
						// Pinpoint the loss status according to the type of scenarios
						mainFailed = orlLossMeasurement.IsMainLossNegative() || ((orlLimit != null) && !orlLimit.PassesLoss(0, wavelength, main, fiberGroup));

						// The remote reading is only judged for bidirectional tests; its value is
						// still passed on, and CreateORLRow shows "--" when the test is not
						// bidirectional.
						if (bidirectional)
							remoteFailed = orlLossMeasurement.IsRemoteLossNegative() || ((orlLimit != null) && !orlLimit.PassesLoss(0, wavelength, remote, fiberGroup));
					}
				}

				// -2 tells CreateORLRow to leave the wavelength cell blank.
				if (!printWavelength)
				{
					wavelength = -2;
				}

				return CreateORLRow(wavelength, main, mainFailed, remote, remoteFailed, bidirectional);
		}


		private TableRow CreateLabeledLossRow(LossMeasurement lossMeasurement, Limit limit, double length, FiberGroup fiberGroup, bool bidirectional, string rowLabel = null, bool printWavelength = false)
		{
			// -1 stays when the measurement has no positive wavelength, which prints as "...";
			// this -1 is still passed to PassesLoss.
			long wavelength = -1;
			double main = double.MinValue;
			double remote = double.MinValue;
			var mainFailed = false;
			var remoteFailed = false;

			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}

				// A reading equal to double.MinValue is treated as missing: it shows "..." and is
				// never judged against the limit.
				if (Math.Abs(lossMeasurement.MainToRemoteLoss - double.MinValue) > EPSILON)
				{
					main = lossMeasurement.MainToRemoteLoss;

					if (limit != null)
					{
						mainFailed = !limit.PassesLoss(length, wavelength, main, fiberGroup);
					}
				}

				// Remote loss is ignored for one-way tests, so it stays missing and the row shows
				// "--".
				if (bidirectional && Math.Abs(lossMeasurement.RemoteToMainLoss - double.MinValue) > EPSILON)
				{
					remote = lossMeasurement.RemoteToMainLoss;

					if (limit != null)
					{
						remoteFailed = !limit.PassesLoss(length, wavelength, remote, fiberGroup);
					}
				}
			}

			if (!printWavelength)
			{
				wavelength = -2;
			}

			return CreateLabeledRow(wavelength, main, mainFailed, remote, remoteFailed, bidirectional, rowLabel);
		}

		/// <summary>
		/// Builds a row of wavelength (bare number), main loss, remote loss and, when
		/// ShowTestTypeValue is on, a label cell. Losses show two decimals, and a negative one gets
		/// a trailing " ?"; for example, -0.123 shows "-0.12 ?" and 0.5 shows "0.50".
		/// </summary>
		protected internal virtual TableRow CreateLabeledRow(long wavelength, double main, bool mainFailed, double remote, bool remoteFailed, bool bidirectional,
			string label = null)
		{
			var row = new TableRow(Context);

			// -2 gives a blank cell; any other wavelength of zero or below prints "...".
			if (wavelength != -2)
			{
				row.AddView(CreateTableCell(wavelength > 0 ? string.Format("{0}", wavelength) : "...", false));
			}
			else
			{
				row.AddView(CreateTableCell("   ", false));
			}

			row.AddView(CreateTableCell(Math.Abs(main - double.MinValue) < EPSILON ? "..." :
				main >= 0 ? string.Format("{0:F2}", main) : string.Format("{0:F2} ?", main), mainFailed));

			// Rows that are not bidirectional always show "--" in the remote column, whatever
			// value was passed.
			row.AddView(CreateTableCell(!bidirectional ? "--" : Math.Abs(remote - double.MinValue) < EPSILON ? "..." :
				remote >= 0 ? string.Format("{0:F2}", remote) : string.Format("{0:F2} ?", remote), remoteFailed));

			if (ShowTestTypeValue)
				row.AddView(CreateTableCellForTestType(string.Format(" {0}", label)));

			return row;
		}

		/// <summary>
		/// Same layout as CreateLabeledRow but for ORL. Missing values are matched exactly against
		/// double.MinValue, main prints with one decimal and remote with two, negatives get no
		/// marker, and the label cell uses the Orl string.
		/// </summary>
		protected internal virtual TableRow CreateORLRow(long wavelength, double main, bool mainFailed, double remote, bool remoteFailed, bool bidirectional)
		{
			var row = new TableRow(Context);

			if (wavelength != -2)
			{
				row.AddView(CreateTableCell(wavelength > 0 ? string.Format("{0}", wavelength) : "...", false));
			}
			else
			{
				row.AddView(CreateTableCell("   ", false));
			}

			row.AddView(CreateTableCell(Equals(main, double.MinValue) ? "..." :
				string.Format("{0:F1}", main), mainFailed));

			row.AddView(CreateTableCell(!bidirectional ? "--" : Equals(remote, double.MinValue) ? "..." :
			string.Format("{0:F2}", remote), remoteFailed));

			if (ShowTestTypeValue)
				row.AddView(CreateTableCellForTestType(string.Format(" {0}", Resources.GetString(Resource.String.Orl))));

			return row;
		}

		/// <summary>
		/// Creates a table cell.
		/// </summary>
		/// <returns>The table cell.</returns>
		/// <param name="text">Text.</param>
		/// <param name="failed">If set to <c>true</c> failed.</param>
		public virtual TextView CreateTableCell(string text, bool failed)
		{
			// Inflated with this view as parent only for layout parameters and not attached; the
			// caller adds it to a row.
			var cell = (TextView)LayoutInflater.From(Context).Inflate(Resource.Layout.OltsTestResultTableTextCell, this, false);
			cell.Text = text;
			// Zero width with weight 1 makes every cell in a row take an equal share of the width.
			cell.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1f);

			if (failed)
			{
				// Failed readings get the error red color; passing ones keep the color from the
				// cell layout.
				cell.SetTextColor(Context.Resources.GetColor(Resource.Color.test_error_red));
			}

			return cell;
		}

		/// <summary>
		/// Creates a table cell for test type.
		/// </summary>
		/// <returns>The testtype table cell.</returns>
		/// <param name="text">Text.</param>
		public virtual TextView CreateTableCellForTestType(string text)
		{
			var cell = (TextView)LayoutInflater.From(Context).Inflate(Resource.Layout.OltsTestResultTableTextCellForTestType, this, false);
			cell.Text = text;
			cell.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1f);

			return cell;
		}

		#endregion

		#region listview

		/// <summary>
		/// Shows the for cert.
		/// </summary>
		/// <param name="lossMeasurements">Loss measurements.</param>
		public void ShowForCert(List<LossMeasurement> lossMeasurements, Limit limit, double length, FiberGroup fiberGroup)
		{
			// Clears old rows. A null or empty list then yields one placeholder row; otherwise
			// each measurement becomes a three-cell row judged against the limit.
			RemoveCurrentRows();

			// Build detailed data
			if (CreateEmptyRow(lossMeasurements))
			{
				return;
			}

			foreach (var lossMeasurement in lossMeasurements)
			{
				_lossReadings.AddView(CreateCertRow(lossMeasurement, limit, length, fiberGroup));
			}
		}

		/// <summary>
		/// Row for a loss measurement with no limit comparison
		/// </summary>
		/// <param name="lossMeasurements">Loss measurements.</param>
		public void ShowForOlts(List<LossMeasurement> lossMeasurements)
		{
			RemoveCurrentRows();
			// Hides the test type header because OLTS rows have no label cell; no method in this
			// class shows it again.
			_col4.Visibility = ViewStates.Gone;

			if (CreateEmptyRow(lossMeasurements))
			{
				return;
			}

			foreach (var lossMeasurement in lossMeasurements)
			{
				_lossReadings.AddView(CreateOltsRow(lossMeasurement));
			}
		}

		/// <summary>
		/// Like CreateLabeledCertRow, but both directions are always read and judged, and the row
		/// comes from CreateRow, whose wavelength cell carries the nm unit.
		/// </summary>
		private TableRow CreateCertRow(LossMeasurement lossMeasurement, Limit limit, double length, FiberGroup fiberGroup)
		{
			long wavelength = -1;
			double main = double.MinValue;
			double remote = double.MinValue;
			var mainFailed = false;
			var remoteFailed = false;

			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}

				if (Math.Abs(lossMeasurement.MainToRemoteLoss - double.MinValue) > EPSILON)
				{
					main = lossMeasurement.MainToRemoteLoss;

					if (limit != null)
					{
						mainFailed = !limit.PassesLoss(length, wavelength, main, fiberGroup);
					}
				}

				if (Math.Abs(lossMeasurement.RemoteToMainLoss - double.MinValue) > EPSILON)
				{
					remote = lossMeasurement.RemoteToMainLoss;

					if (limit != null)
					{
						remoteFailed = !limit.PassesLoss(length, wavelength, remote, fiberGroup);
					}
				}
			}

			return CreateRow(wavelength, main, mainFailed, remote, remoteFailed);
		}

		private TableRow CreateOltsRow(LossMeasurement lossMeasurement)
		{
			// Values pass through unchecked and unjudged, so no cell is ever red; a null
			// measurement gives a row of "...".
			var wavelength = lossMeasurement != null ? lossMeasurement.Wavelength : long.MinValue;
			var main = lossMeasurement != null ? lossMeasurement.MainToRemoteLoss : double.MinValue;
			var remote = lossMeasurement != null ? lossMeasurement.RemoteToMainLoss : double.MinValue;

			return CreateRow(wavelength, main, false, remote, false);
		}

		/// <summary>
		/// Three cells: the wavelength with " nm" (e.g. "850 nm") or "..." when it is not positive,
		/// then main and remote loss formatted as in CreateLabeledRow.
		/// </summary>
		private TableRow CreateRow(long wavelength, double main, bool mainFailed, double remote, bool remoteFailed)
		{
				var row = new TableRow(Context);

				row.AddView(CreateTableCell(wavelength > 0 ? string.Format("{0} nm", wavelength) : "...", false));

				row.AddView(CreateTableCell(Math.Abs(main - double.MinValue) < EPSILON ? "..." :
					main >= 0 ? string.Format("{0:F2}", main) : string.Format("{0:F2} ?", main), mainFailed));

				row.AddView(CreateTableCell(Math.Abs(remote - double.MinValue) < EPSILON ? "..." :
					remote >= 0 ? string.Format("{0:F2}", remote) : string.Format("{0:F2} ?", remote), remoteFailed));

				return row;
		}

		/// <summary>
		/// List overload of the placeholder check, used by ShowForCert and ShowForOlts: returns
		/// true, after adding a row of "..." cells, when the list is null or empty.
		/// </summary>
		private bool CreateEmptyRow(IList<LossMeasurement> lossMeasurements)
		{
			var success = lossMeasurements != null && lossMeasurements.Count > 0;

			// Create the empty row.
			if (!success)
			{
				_lossReadings.AddView(CreateRow(-1, double.MinValue, false, double.MinValue, false));
			}

			return !success;
		}

		/// <summary>
		/// Olts and Orl parameters singature
		/// </summary>
		public void ShowForOltsAndOrOrl(ResultData resultData, FiberGroup fiberGroup, Limit orlLimit)
		{
			// Interleaves loss and ORL rows as ShowForLossAndOrOrl does, but always bidirectional
			// and with no loss limit, so loss cells are never red; only ORL readings are judged,
			// against orlLimit.
			RemoveCurrentRows();

			var lossMeasurements = resultData.LossMeasurements;
			var orlMeasurements = resultData.ORLLossMeasurements;

			if (CreateEmptyRow(resultData))
			{
				return;
			}

			if (lossMeasurements == null && orlMeasurements == null)
			{
				return;
			}

			var rowsCount = 0;

			if (lossMeasurements != null)
			{
				rowsCount = lossMeasurements.Count;
			}

			if (orlMeasurements != null && orlMeasurements.Count > rowsCount)
			{
				rowsCount = orlMeasurements.Count;
			}

			for (var i = 0; i < rowsCount; i++)
			{
				var printWavelength = true;

				if (lossMeasurements != null && i < lossMeasurements.Count)
				{
					// No label is passed, so the label cell shows only a space when
					// ShowTestTypeValue is on.
					_lossReadings.AddView(CreateLabeledOltsRow(lossMeasurements[i], printWavelength, true));
					printWavelength = false;
				}

				if (orlMeasurements != null && i < orlMeasurements.Count)
				{
					_lossReadings.AddView(CreateLabeledOrlRow(orlMeasurements[i], printWavelength, orlLimit, fiberGroup, true));
				}
			}
		}

		/// <summary>
		/// Cert and Orl parameters singature
		/// </summary>
		public void ShowForCertAndOrOrl(ResultData resultData, Limit limit, double length, FiberGroup fiberGroup, Limit orlLimit)
		{
			// Same interleaving, with loss rows judged against limit and length, both directions
			// always shown and no test type label.
			RemoveCurrentRows();

			var lossMeasurements = resultData.LossMeasurements;
			var orlMeasurements = resultData.ORLLossMeasurements;

			if (CreateEmptyRow(resultData))
			{
				return;
			}

			if (lossMeasurements == null && orlMeasurements == null)
			{
				return;
			}

			var rowsCount = 0;

			if (lossMeasurements != null)
			{
				rowsCount = lossMeasurements.Count;
			}

			if (orlMeasurements != null && orlMeasurements.Count > rowsCount)
			{
				rowsCount = orlMeasurements.Count;
			}

			for (var i = 0; i < rowsCount; i++)
			{
				var printWavelength = true;

				if (lossMeasurements != null && i < lossMeasurements.Count)
				{
					_lossReadings.AddView(CreateLabeledCertRow(lossMeasurements[i], limit, length, fiberGroup, true, printWavelength));
					printWavelength = false;
				}

				if (orlMeasurements != null && i < orlMeasurements.Count)
				{
					_lossReadings.AddView(CreateLabeledOrlRow(orlMeasurements[i], printWavelength, orlLimit, fiberGroup, true));
				}
			}
		}

		/// <summary>
		/// Matches CreateLabeledLossRow except that no label reaches CreateLabeledRow.
		/// </summary>
		private TableRow CreateLabeledCertRow(LossMeasurement lossMeasurement, Limit limit, double length, FiberGroup fiberGroup,
			bool bidirectional, bool printWavelength = false)
		{
			long wavelength = -1;
			double main = double.MinValue;
			double remote = double.MinValue;
			var mainFailed = false;
			var remoteFailed = false;

			if (lossMeasurement != null)
			{
				if (lossMeasurement.Wavelength > 0)
				{
					wavelength = lossMeasurement.Wavelength;
				}

				if (Math.Abs(lossMeasurement.MainToRemoteLoss - double.MinValue) > EPSILON)
				{
					main = lossMeasurement.MainToRemoteLoss;

					if (limit != null)
					{
						mainFailed = !limit.PassesLoss(length, wavelength, main, fiberGroup);
					}
				}

				if (bidirectional && Math.Abs(lossMeasurement.RemoteToMainLoss - double.MinValue) > EPSILON)
				{
					remote = lossMeasurement.RemoteToMainLoss;

					if (limit != null)
					{
						remoteFailed = !limit.PassesLoss(length, wavelength, remote, fiberGroup);
					}
				}
			}

			if (!printWavelength)
			{
				wavelength = -2;
			}

			return CreateLabeledRow(wavelength, main, mainFailed, remote, remoteFailed, bidirectional);
		}

		protected internal virtual TableRow CreateLabeledOltsRow(LossMeasurement lossMeasurement, bool printWavelength,
			bool bidirectional)
		{
				// Raw readings go through without the missing-value filter or any limit check; a
				// null measurement prints "..." cells.
				long wavelength = long.MinValue;
				double main = double.MinValue;
				double remote = double.MinValue;

				if (lossMeasurement != null)
				{
					wavelength = lossMeasurement.Wavelength;
					main = lossMeasurement.MainToRemoteLoss;
					remote = lossMeasurement.RemoteToMainLoss;
				}

				if (!printWavelength)
				{
					wavelength = -2;
				}

				return CreateLabeledRow(wavelength, main, false, remote, false, bidirectional);
		}

		#endregion
	}
}
