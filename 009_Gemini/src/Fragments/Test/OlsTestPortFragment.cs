/*
 * Shows the controls of one OLS test port and keeps them in step with an OlsTestPortViewModel
 * through MvvmLight bindings. The controls are an on/off switch, status text, port name,
 * modulation, wavelength and tone spinners, and an expandable details panel. The layout is
 * inflated in OnCreateView. Each OnResume looks up the views, creates the bindings and spinner
 * handlers, and hands the view model the activity; OnPause empties the binding list and detaches
 * the expand-button handler. View model changes reach the view through WhenSourceChanges callbacks
 * that rebuild spinner adapters and selections. User choices go back through ItemSelected handlers
 * that index the same view model lists by spinner position.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Gemini.Olts;
using Gemini.Services;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Helpers;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Binding = GalaSoft.MvvmLight.Helpers.Binding;

namespace Gemini.Fragments.Test
{
    public class OlsTestPortFragment : Fragment
    {
        private const string TAG = "OlsTestPortFragment: {0}";

        /// <summary>
        /// Must be assigned before the fragment resumes, because OnResume binds to it and sets its
        /// Activity.
        /// </summary>
        public OlsTestPortViewModel ViewModel { get; set; }
        private View _fragmentView;
        private ImageButton _expandButton;
        private LinearLayout _detailedInformation;
        private Spinner _modulationSpinner;
        private Spinner _wavelengthSpinner;
        private Spinner _toneSpinner;
        private Switch _onOffButton;
        private TextView _statusText;
        private TextView _portName;
        private TextView _toneLabel;
        private ILogger _logger;

        /// <summary>
        /// Holds the bindings created in BindToViewModel while the fragment is resumed; OnPause
        /// empties it and the next OnResume fills it again.
        /// </summary>
        private List<Binding> _bindings;

        public OlsTestPortFragment(ILogger logger)
        {
            _logger = logger;
            _bindings = new List<Binding>();
        }

        #region Lifecycle
        public override void OnResume()
        {
            base.OnResume();
            // Views are looked up before binding because every binding and handler below reads the
            // fields SetViewReferences sets; _fragmentView comes from OnCreateView, which runs
            // earlier in the lifecycle.
            SetViewReferences();
            BindToViewModel();
            ViewModel.Activity = Activity;
        }

        public override void OnPause()
        {
            base.OnPause();
            // The bindings list is cleared and the click handler detached; the ItemSelected handlers
            // added in BindToViewModel stay attached, so each resume adds another copy of them.
            _bindings.Clear();
            _expandButton.Click -= OnExpandButtonClick;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            _fragmentView = inflater.Inflate(Resource.Layout.fragment_ols_test_port, null);
            return _fragmentView;
        }
        #endregion

        #region Private Methods
        private void BindToViewModel()
        {
            _bindings.Add(
                this.SetBinding(() => ViewModel.StatusText, () => _statusText.Text, BindingMode.OneWay)
            );

            // Source-only binding: each change of ShowDetails runs UpdateShowDetails, which shows
            // or hides the details panel and swaps the expand icon.
            _bindings.Add(
                this.SetBinding(() => ViewModel.ShowDetails)
                    .WhenSourceChanges(() => UpdateShowDetails())
            );

            // This is the only two-way binding here, so toggling the switch writes back to
            // ViewModel.On; the other bindings only carry view model values to the view.
            _bindings.Add(
                this.SetBinding(() => ViewModel.On, () => _onOffButton.Checked, BindingMode.TwoWay)
            );

            // The port enum is turned into display text by PortTypeToPortName before it reaches
            // the text view.
            _bindings.Add(
                this.SetBinding(() => ViewModel.PortType, () => _portName.Text, BindingMode.OneWay)
                    .ConvertSourceToTarget((PhysicalPorts value) => (PortTypeToPortName(value))));

            // A click only notifies the view model; the panel changes afterwards through the
            // ShowDetails binding above.
            _expandButton.Click += OnExpandButtonClick;

            // Each new modulation list rebuilds the spinner adapter; the selection is set
            // separately by the SelectedModulation binding.
            _bindings.Add(
                this.SetBinding(() => ViewModel.Modulations)
                    .WhenSourceChanges(() => UpdateModulations())
            );

            _modulationSpinner.ItemSelected += OnModulationItemSelected;

            // Wavelength options
            _bindings.Add(
              this.SetBinding(() => ViewModel.WavelengthOptions)
                 .WhenSourceChanges(() => UpdateWavelengths())
            );

            // A new option list and a new selected index both run UpdateWavelengths, which
            // rebuilds the adapter and reapplies the index, so either change updates the spinner.
            _bindings.Add(
                this.SetBinding(() => ViewModel.SelectedWavelengthOptionIndex)
                    .WhenSourceChanges(() => UpdateWavelengths())
            );

            _wavelengthSpinner.ItemSelected += OnWavelengthItemSelected;

            _bindings.Add(
              this.SetBinding(() => ViewModel.Tones)
                 .WhenSourceChanges(() => UpdateTone())
            );

            _toneSpinner.ItemSelected += OnToneItemSelected;

            // Unlike the other callbacks, this one posts its work to the UI thread with
            // RunOnUiThread before touching the spinners.
            _bindings.Add(
                this.SetBinding(() => ViewModel.SelectedModulation)
                    .WhenSourceChanges(() =>
                    {
                        Activity.RunOnUiThread(() => UpdateSelectedModulation());
                    })
             );

            ViewModel.Activity = Activity;
        }

        private void OnExpandButtonClick(object sender, EventArgs e)
        {
            ViewModel.ShowDetailsClicked();
        }

        private void OnToneItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // e.Position indexes ViewModel.Tones, matching the list UpdateTone displays, which has
            // one entry per tone in the same order.
            ViewModel.ToneOptionSelected(ViewModel.Tones[e.Position]);
        }

        private void OnWavelengthItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The adapter is built straight from WavelengthOptions, so the spinner position is
            // also the list index.
            ViewModel.WavelengthOptionSelected(ViewModel.WavelengthOptions[e.Position]);
        }

        private void OnModulationItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The spinner shows ModulationDisplayNames(ViewModel.Modulations), and the chosen
            // position is looked up in Modulations.
            ViewModel.ModulationSelected(ViewModel.Modulations[e.Position]);
        }

        private void UpdateSelectedModulation()
        {
            // Tone controls are shown only for ContinuousWave; for every other mode they are set
            // to Gone and take no layout space.
            if (ViewModel.SelectedModulation == OLSModes.ContinuousWave)
            {
                _toneSpinner.Visibility = ViewStates.Visible;
                _toneLabel.Visibility = ViewStates.Visible;
            }
            else
            {
                _toneSpinner.Visibility = ViewStates.Gone;
                _toneLabel.Visibility = ViewStates.Gone;
            }

            // Finds the selected mode's position. For example, Modulations [Tone, ContinuousWave,
            // WaveId] with ContinuousWave selected gives 1; with no match, position 0 is selected.
            int index = 0;
            for (int i = 0; i < ViewModel.Modulations.Count; i++)
            {
                if (ViewModel.Modulations[i] == ViewModel.SelectedModulation)
                {
                    index = i;
                }
            }
            _modulationSpinner.SetSelection(index);
        }

        private void UpdateModulations()
        {
            // Create an ArrayAdapter using the string array and a default spinner layout
            ArrayAdapter arrayAdapter = new
                    ArrayAdapter(Activity, Resource.Layout.spinner_layout, ModulationDisplayNames(ViewModel.Modulations));
            // Specify the layout to use when the list of choices appears
            arrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _modulationSpinner.Adapter = arrayAdapter;
        }

        private void UpdateShowDetails()
        {
            if (ViewModel.ShowDetails)
            {
                _detailedInformation.Visibility = ViewStates.Visible;
                _expandButton.SetImageResource(Resource.Drawable.collapse_icon);
            }
            else
            {
                _detailedInformation.Visibility = ViewStates.Gone;
                _expandButton.SetImageResource(Resource.Drawable.expand_icon);
            }
        }

        private void UpdateTone()
        {
            // Returns early and leaves the spinner as it was, logging an error, when there is no
            // activity to build an adapter from or the view model has no tones.
            if (Activity == null)
            {
                _logger.Error(TAG, "Activity is null");
                return;
            }

            if (ViewModel.Tones == null)
            {
                _logger.Error(TAG, "Tones are null");
                return;
            }

            List<string> displayList = new List<string>();
            int index = 0;
            for (int i = 0; i < ViewModel.Tones.Count; i++)
            {
                Int32 hz = ViewModel.Tones[i];
                // Values under 1000 show in Hz, and larger ones in whole kHz by integer division:
                // 270 gives "270 Hz" and 2000 gives "2 kHz".
                if (hz < 1000)
                {
                    displayList.Add(string.Format("{0} Hz",hz));
                }
                else
                {
                    displayList.Add(string.Format("{0} kHz", (hz / 1000)));
                }

                // Records the selected tone's position for SetSelection below; it stays 0 when
                // SelectedTone is not in the list.
                if (hz == ViewModel.SelectedTone)
                    index = i;
            }

            // Create an ArrayAdapter using the string array and a default spinner layout
            ArrayAdapter arrayAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_layout, displayList);
                
            // Specify the layout to use when the list of choices appears
            arrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _toneSpinner.Adapter = arrayAdapter;

            _toneSpinner.SetSelection(index);
        }

        private void UpdateWavelengths()
        {
            if (Activity == null)
            {
                _logger.Error(TAG, "Activity is null");
                return;
            }

            // A missing option list is logged at info level, unlike the tone case, and leaves the
            // spinner unchanged.
            if (ViewModel.WavelengthOptions == null)
            {
                _logger.Info(TAG, "Display wavelengths are null");
                return;
            }

            // Create an ArrayAdapter using the string array and a default spinner layout
            ArrayAdapter arrayAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_layout, ViewModel.WavelengthOptions);
            // Specify the layout to use when the list of choices appears
            arrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _wavelengthSpinner.Adapter = arrayAdapter;

            // The position comes straight from the view model's index rather than being searched
            // for, as UpdateTone does.
            _wavelengthSpinner.SetSelection(ViewModel.SelectedWavelengthOptionIndex);
        }

        /// <summary>
        /// Initializes the local references for all UI components.
        /// </summary>
        private void SetViewReferences()
        {
            _modulationSpinner = _fragmentView.FindViewById<Spinner>(Resource.Id.test_port_modulation_spinner);
            _toneSpinner = _fragmentView.FindViewById<Spinner>(Resource.Id.test_port_tone_spinner);
            _detailedInformation = _fragmentView.FindViewById<LinearLayout>(Resource.Id.detailed_information);
            _expandButton = _fragmentView.FindViewById<ImageButton>(Resource.Id.expand_button);
            _wavelengthSpinner = _fragmentView.FindViewById<Spinner>(Resource.Id.test_port_wavelength_spinner);
            _statusText = _fragmentView.FindViewById<TextView>(Resource.Id.status_text);
            _portName = _fragmentView.FindViewById<TextView>(Resource.Id.port_name);
            _onOffButton = _fragmentView.FindViewById<Switch>(Resource.Id.test_port_on_off_switch);
            _toneLabel = _fragmentView.FindViewById<TextView>(Resource.Id.test_port_tone_label);
        }

        private List<string> ModulationDisplayNames(List<OLSModes> modes)
        {
            List<string> displayNames = new List<string>();

            // Builds one label per mode in input order: Tone gives the modulated string,
            // ContinuousWave gives cw, WaveId gives standard and Universal gives universal.
            foreach (OLSModes mode in modes)
            {
                switch (mode)
                {
                    case OLSModes.Tone:
                        displayNames.Add(Activity.GetString(Resource.String.dialog_ols_modulated));
                        break;
                    case OLSModes.ContinuousWave:
                        displayNames.Add(Activity.GetString(Resource.String.dialog_ols_cw));
                        break;
                    case OLSModes.WaveId:
                        displayNames.Add(Activity.GetString(Resource.String.dialog_ols_standard));
                        break;
                    case OLSModes.Universal:
                        displayNames.Add(Activity.GetString(Resource.String.dialog_ols_universal));
                        break;
                }
            }

            return displayNames;
        }

        private string PortTypeToPortName(PhysicalPorts port)
        {
            // Left gives the send label; every other port value gives the receive label.
            if (port == PhysicalPorts.Left)
            {
                return Activity.Resources.GetString(Resource.String.ols_test_send);
            }
            else
            {
                return Activity.Resources.GetString(Resource.String.ols_test_recieve);
            }
        }
        #endregion

    }
}
