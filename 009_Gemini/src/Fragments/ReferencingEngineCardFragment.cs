/*
 * Displays one referencing card, either for an OLTS engine or, with MPO methods, for one fiber,
 * built from a single OltsReferenceData passed in at construction. OnCreateView looks up the
 * widgets and wires the reference button, which asks the referencing activity to reference this
 * card's engine. OnViewCreated then fills the labels, the reference date row, the hidden length or
 * ORL line and the result table, but only when reference data was supplied. Hosting code can call
 * DisableReferencingButton to swap the button for an instruction text. The click handler added in
 * OnCreateView is removed in OnDestroyView.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Views.Referencing;
using Java.Lang;
using GalaSoft.MvvmLight.Ioc;
using Java.Util;
using Constants = Gemini.Models.Constants;
using Fragment = Android.Support.V4.App.Fragment;
using TimeZone = Java.Util.TimeZone;

namespace Gemini.Fragments
{
   public class ReferencingEngineCardFragment : BaseFragment
   {
      private readonly Activities.ReferencingActivity _context;

      /// <summary>
      /// Engine index from the reference data; 0 selects the engine-one label and any other value
      /// the engine-two label, and it is the index passed to ReferenceEngine.
      /// </summary>
      int _currentEngine;
      /// <summary>
      /// Zero-based fiber index; the label shows it plus one, so fiber 0 reads as number 1.
      /// </summary>
      int _mpoFiber;
      /// <summary>
      /// Taps left before the hidden length line appears; see the click handler in OnViewCreated.
      /// </summary>
      int _displayLengthCounter = 5;
      TextView _engineCurrentReference;
      TextView _engineNumber;
      ReferencingResultTable _resultTable;
      OltsReferenceData _oltsReferenceData;
      Button _engineReferenceBtn;
      TextView _oneJumperRefNotNeededInst;
      TextView _lengthReference;
      TextView _engineCurrentReferenceDate;
      LinearLayout _engineCurrentReferenceRow;
      LinearLayout _engineCurrentReferenceDateRow;

      public ReferencingEngineCardFragment()
       : this(null, null)
      {
      }

      /// <summary>
      /// Without reference data the card targets engine 0, and OnViewCreated leaves the labels and
      /// table untouched.
      /// </summary>
      [PreferredConstructor]
      public ReferencingEngineCardFragment(Activities.ReferencingActivity context, OltsReferenceData oltsReferenceData, int mpoFiber = 0) : base()
      {
         if (context != null)
         {
            _context = context;
         }
         if (oltsReferenceData != null)
         {
            _currentEngine = oltsReferenceData.EngineIndex;
            _oltsReferenceData = oltsReferenceData;
         }
         else
         {
            _currentEngine = 0;
         }
         _mpoFiber = mpoFiber;
      }


      public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
      {
         var view = inflater.Inflate(Resource.Layout.fragment_referencing_engine_card, null);
         _engineCurrentReference = view.FindViewById<TextView>(Resource.Id.engine_current_reference);
         _engineCurrentReferenceDate = view.FindViewById<TextView> (Resource.Id.engine_current_reference_date);
         _engineCurrentReferenceDateRow = view.FindViewById<LinearLayout> (Resource.Id.engine_current_reference_date_row);
         _engineCurrentReferenceRow = view.FindViewById<LinearLayout>(Resource.Id.engine_current_reference_row);
         _engineNumber = view.FindViewById<TextView>(Resource.Id.engine_number);
         _resultTable = view.FindViewById<ReferencingResultTable>(Resource.Id.result_table);
         _engineReferenceBtn = view.FindViewById<Button>(Resource.Id.engine_reference_button);
         _engineReferenceBtn.Click += OnEngineReferenceButtonClick;
         _oneJumperRefNotNeededInst = view.FindViewById<TextView>(Resource.Id.one_jumper_ref_not_needed_inst);
         _lengthReference = view.FindViewById<TextView>(Resource.Id.length_reference);

         return view;
      }


      void OnEngineReferenceButtonClick(object sender, EventArgs e)
      {
         // The parameterless path leaves _context null, so fall back to the hosting activity.
         (_context ?? (Activity as Activities.ReferencingActivity))?.ReferenceEngine(_currentEngine);
      }

      public override void OnViewCreated(View view, Bundle savedInstanceState)
      {
         base.OnViewCreated(view, savedInstanceState);
			
		if(_oltsReferenceData != null)
		{
			// MPO referencing methods label the card by fiber, all others by engine.
			if(Constants.TestMethod.THREE_JUMPER_MPO.IsSupportedBy(_oltsReferenceData.ReferencingMethod) || Constants.TestMethod.ONE_JUMPER_MPO.IsSupportedBy(_oltsReferenceData.ReferencingMethod))
				_engineNumber.Text = GetString(Resource.String.fiber_no) + " - " + (_mpoFiber+1).ToString();
			else
				_engineNumber.Text = (_currentEngine == 0) ? Resources.GetString(Resource.String.engine_one_number) : Resources.GetString(Resource.String.engine_two_number);

         	_engineCurrentReference.Text = _oltsReferenceData == null ? Resources.GetString(Resource.String.na_string) : _oltsReferenceData.CombinedReferenceMethodText;

            getReferenceTime (_oltsReferenceData);
            _engineCurrentReferenceDate.Text = _oltsReferenceData == null ? Resources.GetString (Resource.String.na_string) : _oltsReferenceData.ReferencingMethod == null ? "" : getReferenceTime (_oltsReferenceData);

            _engineCurrentReferenceDateRow.Visibility = _oltsReferenceData == null || _oltsReferenceData.ReferencingMethod == null? ViewStates.Gone : ViewStates.Visible;
            _engineCurrentReferenceRow.Visibility = _oltsReferenceData == null || _oltsReferenceData.ReferencingMethod == null? ViewStates.Gone : ViewStates.Visible;

			// Because of the post-decrement, the comparison sees 5, 4, 3, 2 and 1 on the first
			// five taps and 0 on the sixth, so the sixth tap on the reference text reveals the
			// length line, which then stays visible.
			_engineCurrentReference.Click += (sender, e) => {
				if (_displayLengthCounter-- <= 0)
					_lengthReference.Visibility = ViewStates.Visible;
			};

					
         string orlData = "";
         orlData = ExtractOrlDataForDebugPurposes(orlData);

         // Without ORL the line shows the length from GetLength, or no text if that chain yields
         // null; with ORL it shows the min and max summary built just above.
         _lengthReference.Text = !_oltsReferenceData.HasORL() ? _oltsReferenceData?.GetLength()?.Length.ToString() : orlData;

               _oltsReferenceData = _oltsReferenceData ?? new OltsReferenceData(true);
               _resultTable.ShowForOltsAndOrOrl(_oltsReferenceData);
         }
      }

      /// <summary>
      /// Builds "min - " followed by each minimum ORL entry's wavelength and power to three
      /// decimals, then a new line and "max - " with the maximum entries in the same form; without
      /// ORL the passed-in text is returned unchanged.
      /// </summary>
      string ExtractOrlDataForDebugPurposes(string orlData)
      {
         var minloss = _oltsReferenceData.GetMinORLLosses();
         var maxloss = _oltsReferenceData.GetMaxORLLosses();
         if (_oltsReferenceData.HasORL())
         {
            orlData = "min - ";
            foreach (var m in minloss)
            {
               orlData += " " + m.Wavelength;
               orlData += " : " + m.OrlPowerMeasurement.ToString("F3");
            }

            orlData += "\nmax - ";
            foreach (var m in maxloss)
            {
               orlData += " " + m.Wavelength;
               orlData += " : " + m.OrlPowerMeasurement.ToString("F3");
            }
         }

         return orlData;
      }

      public override void OnDestroyView()
      {
         if (_engineReferenceBtn != null)
            _engineReferenceBtn.Click -= OnEngineReferenceButtonClick;

         base.OnDestroyView();
      }


      /// <summary>
      /// Disabling greys out the button and shows the one-jumper instruction text, and false
      /// reverses both; it needs the views found in OnCreateView.
      /// </summary>
      public void DisableReferencingButton(bool disable)
      {
         _engineReferenceBtn.Enabled = !disable;
         _oneJumperRefNotNeededInst.Visibility = disable ? ViewStates.Visible : ViewStates.Gone;
      }

      /// <summary>
      /// Takes the timestamp and time zone of the first loss entry, but the first minimum ORL
      /// entry's zone replaces that zone when present. Text is produced only when a loss timestamp
      /// exists, so ORL-only data gives an empty string. The format is day, short month, two-digit
      /// year and 12-hour time with AM/PM.
      /// </summary>
      string getReferenceTime(OltsReferenceData oltsReferenceData)
      {
         string lastSyncText = "";
         var lastLossDate = DateTime.MinValue;
         var lastOrlDate = DateTime.MinValue;
         var lastSyncTimeZone = "GMT";

         if (oltsReferenceData != null)
         {
            if (oltsReferenceData.Loss != null && oltsReferenceData.Loss.Count > 0)
            {
               lastLossDate = oltsReferenceData.GetLosses()[0].TimeStamp;
               lastSyncTimeZone = oltsReferenceData.GetLosses()[0].TimeZone;
            }

            if (oltsReferenceData.MinOrlLoss != null && oltsReferenceData.MinOrlLoss.Count > 0)
            {
               lastOrlDate = oltsReferenceData.GetMinORLLosses()[0].TimeStamp;
               lastSyncTimeZone = oltsReferenceData.GetMinORLLosses()[0].TimeZone;
            }
         }

         if (lastLossDate > DateTime.MinValue)
         {
            lastSyncText = lastLossDate.ToString("dd-MMM-yy, hh:mm:sstt ");
            if (lastSyncTimeZone != null)
               lastSyncText += " " + getTimeZoneAbbreviation(lastLossDate, lastSyncTimeZone);
         }

         return lastSyncText;
      }

      string getTimeZoneAbbreviation(DateTime dateTime, string timeZone)
      {
         var tz = TimeZone.GetTimeZone(timeZone);

         // java.util.Date counts years from 1900 and months from zero, so January becomes 0; only
         // the day matters here, to decide whether daylight time applies to the short zone name.
         var d = new Date(dateTime.Year - 1900, dateTime.Month - 1, dateTime.Day);
         var displayName = tz.GetDisplayName(tz.InDaylightTime(d), TimeZoneStyle.Short, Locale.Default);
         // Disposes the managed wrapper of the Java time zone once its name has been read.
         tz.Dispose();

         return displayName;
      }

   }
}
