/*
 * Renders loss and ORL reference readings as table rows inside one of two inflated TableLayouts, a
 * three-column one and a four-column one, only one of which is visible at a time.
 * ShowForOltsAndOrOrl is the entry point. It inflates the layout, using an ORL-only variant when
 * there is no loss data, and clears old rows. It then groups readings by wavelength and direction
 * and appends one row per grouped entry. Show refills the three-column table and depends on an
 * earlier ShowForOltsAndOrOrl call, because the table fields are assigned only during inflation.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Devices;

namespace Gemini.Views.Referencing
{
	public class ReferencingResultTable : FrameLayout
	{
		/// <summary>
		/// Initialize and the ORL row and header builders read this flag, so it must be set before
		/// ShowForOltsAndOrOrl runs.
		/// </summary>
		private bool _showRemoteORL;
		public bool ShowRemoteORL{
			get{ return _showRemoteORL; }
			set{_showRemoteORL = value;}
		}

		/// <summary>
		/// This is the tolerance for matching a max ORL record to a min one by wavelength, since
		/// wavelengths are compared as doubles, e.g. 1310.0004 and 1310 match.
		/// </summary>
		public double EPSILON = 0.001;

		protected internal TableLayout _threeColumnLossReadingsTableView;
		protected internal TableLayout _fourColumnLossReadingsTableView;

		/// <summary>
		/// None of the constructors inflates anything; the layout and both table fields only appear
		/// once ShowForOltsAndOrOrl calls Initialize.
		/// </summary>
		public ReferencingResultTable(Context context) : base (context)
		{
			
		}

		public ReferencingResultTable(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ReferencingResultTable(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs,defStyle)
		{
		}

		/// <summary>
		/// It inflates the shared table layout, then either a divider for ORL-only data or the body
		/// layout, and picks up both tables; the three-column table starts hidden.
		/// </summary>
		private void Initialize(bool isOrl)
		{
            LayoutInflater layoutInflater = LayoutInflater.From (this.Context);
			layoutInflater.Inflate (Resource.Layout.ReferencingResultTable, this, true);

			if (isOrl) {
                layoutInflater.Inflate (Resource.Layout.Divider, this, true);
				if(ShowRemoteORL){
                    (this.FindViewById<TextView> (Resource.Id.referencingResultRemoteLabel)).Visibility = ViewStates.Gone;
				}
			} else {
                layoutInflater.Inflate (Resource.Layout.ReferencingResultTableBody, this, true);
			}

			this._threeColumnLossReadingsTableView = this.FindViewById<TableLayout> (Resource.Id.referencingResultLossReadingsThreeColumn);
			(this._threeColumnLossReadingsTableView).Visibility = ViewStates.Gone;
			this._fourColumnLossReadingsTableView = this.FindViewById<TableLayout> (Resource.Id.referencingResultLossReadingsFourColumn);
		}

		public void Show(IList<PowerTestData> powerDatas, bool use3 = true)
		{
			this.UseThreeColumnView (use3);

			//Remove All But the Column Headers
			while (this._threeColumnLossReadingsTableView.ChildCount > 2) {
				// Removing index 2 repeatedly shifts the later rows down, so the loop stops with
				// exactly the first two children left.
				this._threeColumnLossReadingsTableView.RemoveViewAt (2);
			}
				
			// The aggregator folds readings of one wavelength into a single entry, whose pair
			// feeds the table and remote columns. A null or empty list yields no rows, which
			// leaves only the headers.
			WavelengthDirectionAggregator<PowerTestData> wavelengthDirectionAggregator = new WavelengthDirectionAggregator<PowerTestData>();
			if (powerDatas != null && powerDatas.Count > 0) {
				foreach (PowerTestData powerData in powerDatas) {
					wavelengthDirectionAggregator.Add(powerData.Wavelength, powerData.TestDirection, powerData);
				}
			}

			foreach (var entry in wavelengthDirectionAggregator.GetAll()) {
				this._threeColumnLossReadingsTableView.AddView (this.CreateTableRow (entry.Key, entry.Value));
			}
		}

		public void ShowForOltsAndOrOrl(OltsReferenceData oltsReferenceData, bool showOltsAndOrl = false)
		{
			// ORL-only data, meaning ORL is present and loss is not, selects the divider layout in
			// Initialize.
			bool onlyOrl = !oltsReferenceData.HasLoss () && oltsReferenceData.HasORL ();
			this.Initialize (onlyOrl);
			this.UseThreeColumnView(false);
			
			// This clears everything after each table's first child, so repeated calls do not
			// stack rows.
			this.RemoveCurrentOltsAndOrOrlRows ();
			bool hasOlts = (oltsReferenceData.Loss != null && oltsReferenceData.Loss.Count > 0);
			bool hasOrl = (oltsReferenceData.MinOrlLoss != null && oltsReferenceData.MinOrlLoss.Count > 0);
			
			// With neither loss entries nor min ORL entries, both tables keep only their first
			// child.
			if (!hasOlts && !hasOrl) {
				return;
			}

			List<PowerTestData> losses = oltsReferenceData.GetLosses ();
			List<ORLTestData> orlMinLosses = oltsReferenceData.GetMinORLLosses ();
			List<ORLTestData> orlMaxLosses = oltsReferenceData.GetMaxORLLosses ();
			int lossRecordCount = 0;
			if (!showOltsAndOrl) {
				// Outside the combined mode, ORL-only data collapses column 3 and stretches column
				// 2. Any other mix resets both settings, which undoes an earlier ORL-only call.
				this._fourColumnLossReadingsTableView.SetColumnCollapsed (3, hasOrl && !hasOlts);
				this._fourColumnLossReadingsTableView.SetColumnStretchable (2, hasOrl && !hasOlts);
			}

			// Olts
			WavelengthDirectionAggregator<PowerTestData> oltsAggregator = null;
			IList<KeyValuePair<double, Tuple<PowerTestData, PowerTestData>>> orderedOlts = null;
			if(hasOlts) {
				oltsAggregator = new WavelengthDirectionAggregator<PowerTestData>();
				foreach (PowerTestData powerData in losses) {
					oltsAggregator.Add(powerData.Wavelength, powerData.TestDirection, powerData);
				}
				orderedOlts = oltsAggregator.GetListOfKeyValuePairs();
				// When both kinds exist, the ORL count below overwrites this one, so each loop
				// below runs over the count of its own list.
				lossRecordCount = orderedOlts.Count;
			}
			
			// ORL
			WavelengthDirectionAggregator<PowerTestData> orlAggregator = null;
			IList<KeyValuePair<double, Tuple<PowerTestData, PowerTestData>>> orderedOrls = null;
			if (hasOrl) {
				orlAggregator = new WavelengthDirectionAggregator<PowerTestData>();
				// Each matched max record is reduced to one upper-limit value from
				// Convert.CalculateUpperLimit. The value is wrapped in a PowerTestData so the same
				// aggregator type can group it by wavelength and direction.
				foreach (ORLTestData powerData in orlMaxLosses) {
					// Find returns null when no min record matches the wavelength and direction;
					// such a max record is skipped.
					ORLTestData orlMinIn_WavelengthDirectionSpecified =	orlMinLosses.Find (wave => Math.Abs (wave.Wavelength - powerData.Wavelength) < EPSILON && wave.TestDirection == powerData.TestDirection);
					if (orlMinIn_WavelengthDirectionSpecified == null) {
						continue;
					}
					double powerMeasurement = Gemini.Olts.Convert.CalculateUpperLimit (orlMinIn_WavelengthDirectionSpecified.MinOrlReference, powerData.MaxOrlReference);
					PowerTestData orlPowerTestData = new PowerTestData ()
					{
						PowerMeasurement = powerMeasurement,
						TestDirection = powerData.TestDirection,
						Wavelength = powerData.Wavelength
					};
					orlAggregator.Add (powerData.Wavelength, powerData.TestDirection, orlPowerTestData);
				}
				orderedOrls = orlAggregator.GetListOfKeyValuePairs ();
				lossRecordCount = orderedOrls.Count;
			}

			// This adds one loss row per grouped entry, always with the wavelength printed, in the
			// order GetListOfKeyValuePairs returns.
			for (int recordIndex = 0; recordIndex < (orderedOlts == null ? 0 : orderedOlts.Count); recordIndex++) {
				if (oltsAggregator != null) {
					this._fourColumnLossReadingsTableView.AddView (this.CreateLabeledOltsRow (orderedOlts [recordIndex].Key, orderedOlts [recordIndex].Value, true));
				}
			}
			int orlIteration = 0;
			for (int recordIndex = 0; recordIndex < (orderedOrls == null ? 0 : orderedOrls.Count); recordIndex++) {
				if (orlAggregator != null) {
					// The single & evaluates both sides, so orlIteration rises on every pass. In
					// combined mode the header row is added only before the first ORL row.
					if (orlIteration++ == 0 & showOltsAndOrl) {
						this._fourColumnLossReadingsTableView.AddView (this.CreateORLHeaderRow ());
					}
					// A missing second slot is passed as -1.0, which CreateLabeledORLRow renders
					// as an empty cell because it prints nothing for negative limits.
					this._fourColumnLossReadingsTableView.AddView (this.CreateLabeledORLRow (orderedOrls [recordIndex].Key, orderedOrls [recordIndex].Value.Item1.PowerMeasurement, orderedOrls [recordIndex].Value.Item2 == null ? -1.0 : orderedOrls [recordIndex].Value.Item2.PowerMeasurement));
				}
			}
		}
		
		/// <summary>
		/// It builds four cells: the wavelength as e.g. "1310nm", the first and second readings
		/// with two decimals (blank when absent), and a blank trailing cell.
		/// </summary>
		private TableRow CreateTableRow(double wavelength,  Tuple<PowerTestData, PowerTestData> powerData)
		{
			string waveLengthValue = string.Format ("{0}nm", wavelength);
			string table = powerData.Item1 == null ? "" : string.Format ("{0:F2}", powerData.Item1.PowerMeasurement);
			string remote = powerData.Item2 == null ? "" : string.Format ("{0:F2}", powerData.Item2.PowerMeasurement);

			TableRow tableRow = new TableRow (this.Context);
			tableRow.AddView (this.CreateTableCell (waveLengthValue));
			tableRow.AddView (this.CreateTableCell (table));
			tableRow.AddView (this.CreateTableCell (remote));
			tableRow.AddView (CreateTableCell (" "));
			return tableRow;
		}

		/// <summary>
		/// Wavelengths inside (-2.1, -1.9) are the no-wavelength marker set by CreateLabeledOltsRow
		/// and print as a blank. The end-label cell is added only when the label is non-empty.
		/// </summary>
		private TableRow CreateLabeledRow(double wavelength,  Tuple<PowerTestData, PowerTestData> mainAndRemotePowerData, string endLabel)
		{
			string waveLengthValue = " "; //Return a blank if it is ORL
			if (wavelength < -1.9 && wavelength > -2.1) {
				//do nothing;
			} else {
				waveLengthValue = string.Format ("{0}nm", wavelength);
			}
			string table = mainAndRemotePowerData.Item1 == null ? "" : string.Format ("{0:F2}", mainAndRemotePowerData.Item1.PowerMeasurement);
			string remote = mainAndRemotePowerData.Item2 == null ? "" : string.Format ("{0:F2}", mainAndRemotePowerData.Item2.PowerMeasurement);

			TableRow tableRow = new TableRow (this.Context);
			tableRow.AddView (this.CreateTableCell (waveLengthValue));
			tableRow.AddView (this.CreateTableCell (table));
			tableRow.AddView (this.CreateTableCell (remote));
			if (!string.IsNullOrEmpty (endLabel)) {
				tableRow.AddView (this.CreateTableCellForTestType (string.Format (" {0}", endLabel)));
			}
			return tableRow;
		}

		/// <summary>
		/// The cells are the wavelength (with a trailing space, e.g. "1550nm "), the first limit's
		/// text, a remote cell only when ShowRemoteORL is set, and the ORL type label. A negative
		/// limit gives an empty text cell.
		/// </summary>
		private TableRow CreateLabeledORLRow(double wavelength,  double orlUpperLimit, double orlUpperLimit2)
		{
			string waveLengthValue = " "; //Return a blank if it is ORL
			if (wavelength < -1.9 && wavelength > -2.1)
			{
				//do nothing;
			}
			else
			{
				waveLengthValue = string.Format("{0}nm ", wavelength);
			}
			string orlTextValue = orlUpperLimit < 0 ? "" : string.Format("{0} {1} {2}", Miscellaneous.MINORLLOWERLIMIT, this.Resources.GetString(Resource.String.Ref_Text_Reference), orlUpperLimit);
			TableRow tableRow = new TableRow(this.Context);
			tableRow.AddView (this.CreateTableCell (waveLengthValue));
			tableRow.AddView(this.CreateTableCell(orlTextValue));
			if (ShowRemoteORL) {
				string orlRemoteTextValue = orlUpperLimit2 < 0 ? "" : string.Format ("{0} {1} {2}", Miscellaneous.MINORLLOWERLIMIT, this.Resources.GetString (Resource.String.Ref_Text_Reference), orlUpperLimit2);
				tableRow.AddView (this.CreateTableCell (orlRemoteTextValue));
			}
			tableRow.AddView (this.CreateTableCellForTestType (string.Format (" {0}", this.Resources.GetString (Resource.String.Test_Titles_ORL))));
			return tableRow;
		}

		/// <summary>
		/// The row is built by hand because ORL has no header row in the layout. Its weights are
		/// .2, .3 (plus .3 for the remote header) and .2, so without the remote header the target
		/// cell takes 3/7 of the row width.
		/// </summary>
		private TableRow CreateORLHeaderRow ()
		{
			string waveLengthValue = " "; //Return a blank if it is ORL
			string targetSortColumnString = this.Resources.GetString (Resource.String.Referencing_Result_Header_Target_Sort_Column);
			TableRow tableRow = new TableRow (this.Context);
			TextView cell = this.CreateTableCell (targetSortColumnString, .3f);

			//This is done in the xml for the column headings.. needs to be done manually for the ORL.. since there is no header row for ORL for some reason
			cell.SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
			cell.SetTextSize (Android.Util.ComplexUnitType.Sp, 13);
			cell.SetTextColor (this.Resources.GetColor (Resource.Color.header_text));

			tableRow.AddView (this.CreateTableCell (waveLengthValue, .2f));
			tableRow.AddView (cell);
			if (ShowRemoteORL) {
				cell = this.CreateTableCell (targetSortColumnString, .3f);
				cell.SetTypeface (Typeface.SansSerif, TypefaceStyle.Bold);
				cell.SetTextSize (Android.Util.ComplexUnitType.Sp, 13);
				cell.SetTextColor (this.Resources.GetColor (Resource.Color.header_text));
				tableRow.AddView (cell);
			}
			tableRow.AddView (this.CreateTableCell (" ", .2f));
			return tableRow;
		}

        /// <summary>
        /// Only the first child of each table is kept here, while Show keeps two in the
        /// three-column table.
        /// </summary>
        private void RemoveCurrentOltsAndOrOrlRows ()
		{
			while (this._threeColumnLossReadingsTableView.ChildCount > 1) {
				this._threeColumnLossReadingsTableView.RemoveViewAt (1);
			}

			while (this._fourColumnLossReadingsTableView.ChildCount > 1) {
				this._fourColumnLossReadingsTableView.RemoveViewAt (1);
			}
		}

		/// <summary>
		/// When printWavelength is false, the wavelength is replaced with -2.0, which
		/// CreateLabeledRow turns into a blank cell; the row ends with the loss label.
		/// </summary>
		protected internal virtual TableRow CreateLabeledOltsRow (double wavelength, Tuple<PowerTestData, PowerTestData> mainAndRemotePowerData, bool printWavelength)
		{
			if (!printWavelength) {
				wavelength = -2.0; //Ugly hack way to not print the wavelength
			}
			return this.CreateLabeledRow (wavelength, mainAndRemotePowerData, this.Resources.GetString (Resource.String.Test_Titles_Loss));
		}

		/// <summary>
		/// A width of 0 plus a weight makes TableRow share the row width in proportion to the
		/// weights, e.g. weights .2 and .3 split it 2:3.
		/// </summary>
		protected internal virtual TextView CreateTableCell(string text, float weight)
        {
            TextView textView = (TextView) LayoutInflater.From(this.Context).Inflate(Resource.Layout.ReferencingResultTableCell, this, false);
            textView.Text = text;
			if (text.Length > 11) {
				textView.LayoutParameters.Height = (int)(textView.LayoutParameters.Height * 1.4);
			}
			textView.LayoutParameters = new TableRow.LayoutParams (0, LinearLayout.LayoutParams.WrapContent, weight);

            return textView;
        }

        /// <summary>
        /// This matches the weighted overload with a weight of 1, so cells built this way share the
        /// row width equally.
        /// </summary>
        protected internal virtual TextView CreateTableCell(string text)
        {
            TextView textView = (TextView) LayoutInflater.From(this.Context).Inflate(Resource.Layout.ReferencingResultTableCell, this, false);
            textView.Text = text;
			textView.LayoutParameters = new TableRow.LayoutParams (0, LinearLayout.LayoutParams.WrapContent, 1.0f);

			return textView;
        }

        /// <summary>
        /// After any call, exactly one of the two tables is visible.
        /// </summary>
        protected internal virtual void UseThreeColumnView(bool threeColumn)
		{
			if (!threeColumn) {
				this._threeColumnLossReadingsTableView.Visibility = ViewStates.Gone;
				this._fourColumnLossReadingsTableView.Visibility = ViewStates.Visible;
			} else {
				this._threeColumnLossReadingsTableView.Visibility = ViewStates.Visible;
				this._fourColumnLossReadingsTableView.Visibility = ViewStates.Gone;
			}

		}

		/// <summary>
		/// The test-type label column uses its own cell layout, with a weight of 1 like a plain
		/// cell.
		/// </summary>
		public virtual TextView CreateTableCellForTestType(string text)
		{
			TextView textView = (TextView)LayoutInflater.From(this.Context).Inflate(Resource.Layout.ReferencingResultTableCellForTestType, this, false);
			textView.Text = text;
			textView.LayoutParameters = new TableRow.LayoutParams (0, LinearLayout.LayoutParams.WrapContent, 1.0f);

			return textView;
		}
	
    }
}
