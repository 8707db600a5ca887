/*
 * Shows saved OPM readings as list rows, one row per entry of TestData. Each row shows the
 * wavelength, with WavelengthDisplayUnits appended when set. It also shows a reading that the
 * supplied OpmReadingDelegate computes from the row's data, rounded to two decimals and labelled
 * dBm or mW according to ReadingDisplayUnits. Both unit properties are read on every GetView, so
 * changes apply to rows drawn afterwards.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Olts;
using Gemini.Shared;

namespace Gemini.Adapters
{
    public class OpmReadingsListAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private readonly OpmReadingDelegate _readingDelegate;
        private readonly Activity _activity;

        public OpmReadingsListAdapter(Activity activity, List<OPMTestData> data, OpmReadingDelegate readingDelegate)
        {
            TestData = data;
            _activity = activity;
            _inflater = (LayoutInflater) activity.GetSystemService("layout_inflater");
            _readingDelegate = readingDelegate;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // No item object is exposed; callers read rows through TestData.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Count follows whatever list TestData currently holds, so replacing that list changes the
        /// row count.
        /// </summary>
        public override int Count => TestData.Count;

        public string WavelengthDisplayUnits { get; set; }

        public OpmUnits ReadingDisplayUnits { get; set; }

        public List<OPMTestData> TestData { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var workingView = convertView;

            if (convertView == null)
            {
                workingView = _inflater.Inflate(Resource.Layout.saved_readings_list_item_view, null);
            }

            var wavelengthDisplay = workingView.FindViewById<TextView>(Resource.Id.savedOpmWavelength);

            if (WavelengthDisplayUnits == null)
            {
                wavelengthDisplay.Text = TestData[position].Wavelength.ToString();
            }
            else
            {
                wavelengthDisplay.Text = $"{TestData[position].Wavelength} {WavelengthDisplayUnits}";
            }

            var readingDisplay = workingView.FindViewById<TextView>(Resource.Id.readingLocation);
            var powerUnits = ReadingDisplayUnits == OpmUnits.DBM ? _activity.GetString(Resource.String.dBm) : _activity.GetString(Resource.String.mW);
            // decimal.Round uses banker's rounding by default, so 1.235 becomes 1.24 and 1.225
            // becomes 1.22. The format then keeps two decimal places and at least one integer
            // digit, so 0.5 shows as 0.50.
            var roundedReading = decimal.Round((decimal)_readingDelegate(TestData[position]), 2);
            readingDisplay.Text = $"{roundedReading.ToString("#0.00", System.Globalization.CultureInfo.InvariantCulture)} {powerUnits}";


            return workingView;
        }
    }
}
