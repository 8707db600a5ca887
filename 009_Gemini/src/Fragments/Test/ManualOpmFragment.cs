using System;
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Gemini.Adapters;
using Gemini.Helpers;
using Gemini.Interfaces;
using Gemini.Services;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Android.Widget;
using Android.App;
using static Gemini.Helpers.PrimitiveHelper;
using Android.Graphics;
using Gemini.Olts;
using Gemini.ViewModels.Base;
using Gemini.Shared;

namespace Gemini.Fragments.Test
{
	public class ManualOpmFragment : Android.Support.V4.App.Fragment
	{
		public ManualOpmViewModel ViewModel { get; set; } = null;

		[PreferredConstructor]
		public ManualOpmFragment()
			: this(ServiceLocator.Current.GetInstance<ILogger>(), ServiceLocator.Current.GetInstance<ManualOpmViewModel>())
		{
		}

		public ManualOpmFragment(ILogger logger, ManualOpmViewModel viewModel)
		{
			if (logger == null) { throw new ArgumentNullException("logger"); }
			if (viewModel == null) { throw new ArgumentNullException("viewModel"); }
			_logger = logger;
			ViewModel = viewModel;
			// Activity is normally still null while the constructor runs, so OnResume and
			// BindToViewModel assign it again once the fragment is attached.
			ViewModel.Activity = this.Activity;
		}

		public override void OnResume()
		{
			base.OnResume();
			// The adapter is dropped on every resume so the next TestData change builds a new one
			// and reattaches it to the list view with the current display units.
			_adapter = null;

			// View references must be found before binding, because the bindings and event
			// handlers below target these widgets.
			SetViewReferences();
			BindToViewModel();

			// The view model resumes after the bindings exist, so changes it raises on resume
			// reach the view.
			ViewModel.OnResume();
			ViewModel.Activity = Activity;

		}

		public override void OnPause()
		{
			// Pausing the view model before detaching keeps the bindings alive for any change it
			// raises while stopping.
			base.OnPause();
			ViewModel.OnPause();
			UnBindViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			_fragmentView = inflater.Inflate(Resource.Layout.ManualOpmLayout, null);
			return _fragmentView;
		}

		private void SetViewReferences()
		{
			_searchingText = _fragmentView.FindViewById<TextView>(Resource.Id.manualOpmSearchingText);
			_opmView = _fragmentView.FindViewById<RelativeLayout>(Resource.Id.manualOpmRoot);
			_modeView = _fragmentView.FindViewById<TextView>(Resource.Id.manualOpmModeText);
			_referenceButton = _fragmentView.FindViewById<Button>(Resource.Id.manualOpmReferenceButton);
			_toneTextView = _fragmentView.FindViewById<TextView>(Resource.Id.manualOpmTone);
			_wavelengthSpinner = _fragmentView.FindViewById<Spinner>(Resource.Id.manualOpmWavelengthSpinner);
			_wavelengthTextView = _fragmentView.FindViewById<TextView>(Resource.Id.manualOpmWavelengthText);
			_searchingVeiw = _fragmentView.FindViewById<RelativeLayout>(Resource.Id.manualOpmSearchingView);
			_progressBar = _fragmentView.FindViewById<ProgressBar>(Resource.Id.manualOpmProgressBar);
			_readingListView = _fragmentView.FindViewById<ListView>(Resource.Id.manualOpmReadingsListView);
			_readingListView.Divider = null;
			_readingListView.DividerHeight = 0;
			_searchingText.Text = GetString(Resource.String.SearchingForDevice);
		}

		private void BindToViewModel()
		{
			_logger.Info(TAG, "BindToViewModel called");
			_listBinding = new List<Binding>();
			_listBinding.Add(this.SetBinding(() => ViewModel.DeviceEnabled)
				.WhenSourceChanges(() =>
				{
					// Binding callbacks may fire off the UI thread, so every view update is posted
					// to it.
					Activity.RunOnUiThread(UpdateFoundDeviceViewState);
				}));

			_listBinding.Add(this.SetBinding(() => ViewModel.ToneText,
				_toneTextView, () => _toneTextView.Text, BindingMode.OneWay));

			_listBinding.Add(this.SetBinding(() => ViewModel.ModeText,
				_modeView, () => _modeView.Text, BindingMode.OneWay));

			_listBinding.Add(this.SetBinding(() => ViewModel.DisplayUnits)
			.WhenSourceChanges(() =>
				 {
					 Activity.RunOnUiThread(DisplayUnitsChanged);
				 }));

			_listBinding.Add(this.SetBinding(() => ViewModel.IsReferenced, _referenceButton, () => _referenceButton.Text, BindingMode.OneWay)
				.ConvertSourceToTarget(GetReferenceText));

			_listBinding.Add(this.SetBinding(() => ViewModel.TestData)
				.WhenSourceChanges(() =>
				{
					Activity.RunOnUiThread(UpdateTestData);

				}));

			_listBinding.Add(this.SetBinding(() => ViewModel.IsReceivingWaveId)
				.WhenSourceChanges(() =>
				 {
					 Activity.RunOnUiThread(UpdateIsReceivingWaveId);
				 }));

			_listBinding.Add(this.SetBinding(() => ViewModel.HasError)
				.WhenSourceChanges(() =>
				{
					Activity.RunOnUiThread(DisplayErrorToUser);
				}));

			_listBinding.Add(this.SetBinding(() => ViewModel.Wavelengths)
				.WhenSourceChanges(() =>
				 {
					 Activity.RunOnUiThread(UpdateWavelengths);
				 }));
			// These handlers are removed in UnBindViewModel; subscribing on every resume without
			// that would fire each click or selection more than once.
			_wavelengthSpinner.ItemSelected += OnWavelengthItemSelected;
			_referenceButton.Click += OnReferenceButtonClick;
			ViewModel.Activity = Activity;
		}

		private void OnReferenceButtonClick(object sender, EventArgs e)
		{
			ViewModel.ReferenceButtonClicked();
		}

		private void UnBindViewModel()
		{
			// Returns early when no bindings are held, so calling this twice is harmless; the
			// handlers are then only removed on the first call.
			if (_listBinding == null) { return; }
			foreach (Binding b in _listBinding)
			{
				b.Detach();
			}
			_listBinding = null;
			_wavelengthSpinner.ItemSelected -= OnWavelengthItemSelected;
			_referenceButton.Click -= OnReferenceButtonClick;
		}

		private string GetReferenceText(bool isReferenced)
		{
			if (isReferenced)
			{
				return GetString(Resource.String.TestView_OpmView_ReferencedButtonText);
			}
			return GetString(Resource.String.TestView_OpmView_SetReferenceButtonText);
		}

		private void UpdateIsReceivingWaveId()
		{
			if (ViewModel.IsReceivingWaveId)
			{
				_wavelengthSpinner.Visibility = ViewStates.Gone;
				_wavelengthTextView.Visibility = ViewStates.Gone;
				return;
			}
			_wavelengthSpinner.Visibility = ViewStates.Visible;
			_wavelengthTextView.Visibility = ViewStates.Visible;
		}

		private void UpdateWavelengths()
		{
			if (Activity == null)
			{
				_logger.Error(TAG, "Activity is null");
				return;
			}
			if (ViewModel.Wavelengths == null)
			{
				_logger.Info(TAG, "Display wavelengths are null");
				return;
			}
			ArrayAdapter adapter = new ArrayAdapter(Activity, Resource.Layout.NickNameSpinnerLayout, ViewModel.Wavelengths);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_wavelengthSpinner.Adapter = adapter;
		}

		private void OnWavelengthItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Position indexes the same Wavelengths list the spinner adapter was built from, so
			// both must stay in step; an empty or null list ignores the selection.
			if (ViewModel.Wavelengths == null || ViewModel.Wavelengths.Count == 0) { return; }
			ViewModel.WavelengthSelected(ViewModel.Wavelengths[e.Position]);
		}

		private void UpdateTestData()
		{
			if (ViewModel.TestData == null)
			{
				_logger.Error(TAG, "Update test data called but no test data available");
				return;
			}
			if (_adapter == null)
			{
				// Readings are turned into numbers through GetResultsInUnits, which reads
				// DisplayUnits at the time each value is asked for, so a units change needs no
				// rebuild.
				_adapter = new OpmReadingsListAdapter(Activity, ViewModel.TestData, GetResultsInUnits);
				_adapter.WavelengthDisplayUnits = GetString(Resource.String.OpmUnitOfMeasureNm);
				_adapter.ReadingDisplayUnits = ViewModel.DisplayUnits;
				_readingListView.Adapter = _adapter;
			}
			// Later updates reuse the existing adapter and only swap its data, keeping the list
			// view attached.
			_adapter.TestData = ViewModel.TestData;
			_adapter.NotifyDataSetChanged();
		}

		private void DisplayUnitsChanged()
		{
			// Before the first readings arrive there is no adapter; its units are set from
			// DisplayUnits when UpdateTestData creates it.
			if (_adapter == null)
			{
				_logger.Info(TAG, "DisplayUnitsChanged: Adapter is null");
				return;
			}
			_adapter.ReadingDisplayUnits = ViewModel.DisplayUnits;
		}

		/// <summary>
		/// Returns the power reading in dBm mode and the loss reading for any other unit.
		/// </summary>
		double GetResultsInUnits(OPMTestData result)
		{
			if (ViewModel.DisplayUnits == OpmUnits.DBM)
			{
				return result.PowerMeasurement;
			}
			return result.LossMeasurement;
		}

		/// <summary>
		/// An error only refreshes the searching or device view; HasError is read but does not
		/// change what is shown.
		/// </summary>
		private void DisplayErrorToUser()
		{
			bool hasError = ViewModel.HasError;
			UpdateFoundDeviceViewState();
		}

		/// <summary>
        /// changes text on the searching for device page
        /// </summary>
		private void UpdateFoundDeviceViewState()
		{
			_logger.Info(TAG, "Update found device view state called.");
			// The searching view, its text and progress bar are shown exactly when the reading
			// view is hidden, keyed on DeviceEnabled.
			_searchingVeiw.Visibility = ViewModel.DeviceEnabled ? ViewStates.Gone : ViewStates.Visible;
			_searchingText.Visibility = ViewModel.DeviceEnabled ? ViewStates.Gone : ViewStates.Visible;
			_progressBar.Visibility = ViewModel.DeviceEnabled ? ViewStates.Gone : ViewStates.Visible;
			_opmView.Visibility = ViewModel.DeviceEnabled ? ViewStates.Visible : ViewStates.Gone;
			// Resets the searching text whenever the device drops, so the searching screen always
			// shows the searching message.
			if (!ViewModel.DeviceEnabled) { _searchingText.Text = GetString(Resource.String.SearchingForDevice); }
		}

        #region Variables
        private static readonly string TAG = "ManualOpmFragment: {0}";
		private readonly ILogger _logger;
		private View _fragmentView = null;
		private TextView _searchingText = null;
		private TextView _modeView = null;
		private TextView _toneTextView = null;
		private TextView _wavelengthTextView = null;
		private ProgressBar _progressBar = null;
		private RelativeLayout _searchingVeiw = null;
		private Button _referenceButton = null;
		private Spinner _wavelengthSpinner = null;
		private View _opmView = null;
		private ListView _readingListView = null;
		private List<Binding> _listBinding = null;
		private OpmReadingsListAdapter _adapter = null;
        #endregion
    }
}
