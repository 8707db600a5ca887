/*
 * Lets the user pick a referencing method, fiber type, calibration cord length and MPO polarity,
 * then validates the choice and hands it to the referencing activity to start the steps.
 * Initialize inflates the layout, resolves the rogue device service and binds the spinners, text
 * fields and buttons. Selecting a method shows or hides the cord length and polarity inputs.
 * OnContinueClicked checks the length and the fiber combination and turns a one-jumper choice into
 * a device-specific method from the unit's engine modes. It then calls StartReferencingSteps, with
 * or without polarity.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Activities;
using Gemini.Exceptions;
using Gemini.Models.Constants;
using Gemini.Shared;
using Gemini.Views.ViewHelpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Gemini.Views.Referencing
{
    public class ReferencingTypeView : RelativeLayout
    {
        #region Member variables

        private Spinner _testMethodName;
        private Spinner _fiberType;
        private TextView _calCordLengthLabel;
        private EditText _calCordLength;

        private TextView _polarityLabel;
        private Spinner _mpoPolarity;

        /// <summary>
        /// Resolved once in Initialize from the service locator; ConvertOneJumperReferencingAsync
        /// asks it for the device's engines.
        /// </summary>
        private IRogueDeviceSupportService _rogueService;

        private Button _continueButton;
        private Button _cancelButton;

        private ReferencingActivity ReferencingActivity => Context as ReferencingActivity;

        /// <summary>
        /// Still NONE when BindTestMethod builds the spinner list, because Initialize runs in the
        /// constructor before SetTestMethod can be called.
        /// </summary>
        private TestMethod _testMethodReferencingFor = TestMethod.NONE;
        #endregion

        #region Constructor/Destructor
        public ReferencingTypeView(Context context) : base(context)
        {
            Initialize();
        }

        public ReferencingTypeView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReferencingTypeView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
        #endregion

        #region Private Methods
        private void Initialize()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.referencing_test_type_layout, this, true);
            // GetInstance runs during construction, so the service must be registered before this
            // view is inflated.
            _rogueService = ServiceLocator.Current.GetInstance<IRogueDeviceSupportService>();

            // The selection handler attached in BindTestMethod reads the length and polarity
            // views. Those are only assigned by BindCalCordLength and BindPolarity, so they must
            // be bound before the first selection event is handled.
            BindTestMethod();
            BindFiberType();
            BindCalCordLength();
            BindPolarity();
            BindButtons();
        }

        public void SetTestMethod(TestMethod testMethod)
        {
            // A null method is treated as NONE, so the calls below never dereference null.
            if (testMethod == null)
            {
                testMethod = TestMethod.NONE;
            }

            _testMethodReferencingFor = testMethod;
            ReferencingMethod desiredReferencingForMethod = testMethod.GetMatchingReferencingMethod();
            // The index is looked up in this method's available list. A negative result means the
            // matching method is not there, and the first spinner entry is selected instead.
            int onlyReferencingOption = TestMethod.GetIndexForMethod(_testMethodReferencingFor.GetAvailableReferencingMethods(), desiredReferencingForMethod);
            if(onlyReferencingOption >= 0)
            {
                _testMethodName.SetSelection(onlyReferencingOption);
            }
            else
            {
                _testMethodName.SetSelection(0);
            }
        }

        private void BindTestMethod()
        {
            List<ReferencingMethod> availableReferencingMethods = _testMethodReferencingFor.GetAvailableReferencingMethods();

            _testMethodName = FindViewById<Spinner>(Resource.Id.referencingTestMethod);

            // Items are wrapped for display; OnTestMethodItemSelected and OnContinueClicked unwrap
            // SelectedItem back to a ReferencingMethod.
            var items = SpinnerContentWrapper<ReferencingMethod>.Wrap(availableReferencingMethods);
            var adapter = new ArrayAdapter<SpinnerContentWrapper<ReferencingMethod>>(Context, Resource.Layout.custom_spinner_item_white_text, items);
            adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _testMethodName.Adapter = adapter;
            _testMethodName.ItemSelected += OnTestMethodItemSelected;
        }

        private void BindFiberType()
        {
            var items = SpinnerContentWrapper<FiberType>.Wrap(FiberType.Values);
            var adapter = new ArrayAdapter(Context, Resource.Layout.custom_spinner_item_white_text, items);
            adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _fiberType = FindViewById<Spinner>(Resource.Id.referencingFiberType);
            _fiberType.Adapter = adapter;
        }

        /// <summary>
        /// The cord length field and label show only for THREE_JUMPER, THREE_JUMPER_MPO and
        /// ONE_JUMPER_MPO_DCQ. Showing them overwrites any typed length with 0.3 for
        /// THREE_JUMPER_MPO and 2.0 otherwise. Polarity shows only for the two MPO methods.
        /// </summary>
        private void OnTestMethodItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var selection = SpinnerContentWrapper<ReferencingMethod>.Unwrap(_testMethodName.SelectedItem);
            if (selection == ReferencingMethod.THREE_JUMPER
                || selection == ReferencingMethod.THREE_JUMPER_MPO
                || selection == ReferencingMethod.ONE_JUMPER_MPO_DCQ)
            {
                _calCordLength.Visibility = ViewStates.Visible;
                _calCordLengthLabel.Visibility = ViewStates.Visible;
                _calCordLength.Text = (selection == ReferencingMethod.THREE_JUMPER_MPO) ? "0.3" : "2.0";
            }
            else
            {
                // Hiding keeps the old text, and OnContinueClicked still parses it. A hidden field
                // whose text is not a non-negative number therefore still blocks Continue.
                _calCordLength.Visibility = ViewStates.Gone;
                _calCordLengthLabel.Visibility = ViewStates.Gone;
            }

            if (selection == ReferencingMethod.THREE_JUMPER_MPO || selection == ReferencingMethod.ONE_JUMPER_MPO_DCQ)
            {
                _mpoPolarity.Visibility = ViewStates.Visible;
                _polarityLabel.Visibility = ViewStates.Visible;
            }
            else
            {
                _mpoPolarity.Visibility = ViewStates.Gone;
                _polarityLabel.Visibility = ViewStates.Gone;
            }
        }

        private void BindCalCordLength()
        {
            _calCordLengthLabel = FindViewById<TextView>(Resource.Id.calCordLengthLabel);
            _calCordLength = FindViewById<EditText>(Resource.Id.calCordLength);
        }

        private void BindPolarity()
        {
            _polarityLabel = FindViewById<TextView>(Resource.Id.polarity_label);
            _mpoPolarity = FindViewById<Spinner>(Resource.Id.mpoPolarity);

            // Only MpoPolarity.CustomValues are offered; the chosen value is read only for the two
            // MPO methods in OnContinueClicked.
            var items = SpinnerContentWrapper<MpoPolarity>.Wrap(MpoPolarity.CustomValues);
            var adapter = new ArrayAdapter(Context, Resource.Layout.custom_spinner_item_white_text, items);
            adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _mpoPolarity.Adapter = adapter;
        }

        private void BindButtons()
        {
            _continueButton = FindViewById<Button>(Resource.Id.referencing_type_btn_continue);
            _continueButton.Click += (sender, e) => { OnContinueClicked(); };

            _cancelButton = FindViewById<Button>(Resource.Id.referencing_type_btn_cancel);
            // Cancel returns to the engines view instead of starting referencing.
            _cancelButton.Click += async (sender, e) => {
                await ReferencingActivity.ShowEnginesView();
            };
        }

        /// <summary>
        /// Checks run in order, and each failure shows a toast and returns without starting
        /// referencing: cord length first, then self reference on multimode fiber, then the
        /// one-jumper conversion. The THREE_JUMPER_MPO and ONE_JUMPER_MPO_DCQ branches start
        /// referencing with polarity and return, skipping the final NONE check; every other method
        /// reaches that check.
        /// </summary>
        public async Task OnContinueClicked()
        {
            var selectedValue = SpinnerContentWrapper<ReferencingMethod>.Unwrap(_testMethodName.SelectedItem);
            var fiberType = SpinnerContentWrapper<FiberType>.Unwrap(_fiberType.SelectedItem);

            double calCordLength;
            // The invariant culture requires a dot separator: 2.0 parses, but 2,0 fails, and a
            // negative value such as -1 is rejected. The check runs even for methods whose length
            // field is hidden.
            if (double.TryParse(_calCordLength.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out calCordLength) == false || calCordLength < 0)
            {
                Toast.MakeText(ReferencingActivity, Resources.GetString(Resource.String.settings_bundle_length_error), ToastLength.Short).Show();

                return;
            }

            if (selectedValue == ReferencingMethod.SELF_REFERENCE && fiberType.IsMultiMode())
            {
                Toast.MakeText(ReferencingActivity, Resource.String.invalid_selfref_fiber_selection, ToastLength.Short).Show();
                return;
                //App does not support Multimode on a single Singlemode device or Singlemode on a single Multimode device
            }
            if (selectedValue == ReferencingMethod.ONE_JUMPER)
            {
                // Declared before the try so the catch blocks can use the engine index in their
                // message.
                int engine = 0;
                try
                {
                    engine = ReferencingActivity.EngineIndex;
                    // Replaces the generic ONE_JUMPER with a method that fits the connected unit's
                    // engines.
                    selectedValue = await ConvertOneJumperReferencing(fiberType, engine, false);
                }
                catch (TestNotSupportedException ex)
                {
                    Toast.MakeText(ReferencingActivity, string.Format(ReferencingActivity.GetString(Resource.String.method_and_fiber_type_not_supported), fiberType), ToastLength.Short).Show();
                    return;
                }
                catch(EngineDoesNotSupportTestException ex)
                {
                    // Index 0 yields 2 and any other index yields 1, the one-based number of the
                    // other engine.
                    int engineNumber = engine == 0 ? 2 : 1;
                    Toast.MakeText(ReferencingActivity, string.Format(ReferencingActivity.GetString(Resource.String.engine_and_fiber_type_not_supported), engineNumber, fiberType), ToastLength.Long).Show();
                    return;
                }
            }
            else if(selectedValue == ReferencingMethod.THREE_JUMPER_MPO)
            {
                var mpoPolarity = SpinnerContentWrapper<MpoPolarity>.Unwrap(_mpoPolarity.SelectedItem);
                // Only this branch and the DCQ branch pass polarity; the cord length is passed as
                // well.
                ReferencingActivity.StartReferencingSteps(selectedValue, fiberType, mpoPolarity, calCordLength);
                return;
            }
            else if(selectedValue == ReferencingMethod.ONE_JUMPER_MPO_DCQ)
            {
                int engine = 0;
                try
                {
                    engine = ReferencingActivity.EngineIndex;
                    // Passing true makes the conversion return an MPO variant, so selectedValue
                    // becomes ONE_JUMPER_MPO_DCQ, ONE_JUMPER_MPO_DMM or ONE_JUMPER_MPO_DSM before
                    // referencing starts.
                    selectedValue = await ConvertOneJumperReferencing(fiberType, engine,true);
                }
                catch (TestNotSupportedException ex)
                {
                    Toast.MakeText(ReferencingActivity, string.Format(ReferencingActivity.GetString(Resource.String.method_and_fiber_type_not_supported), fiberType), ToastLength.Short).Show();
                    return;
                }
                catch (EngineDoesNotSupportTestException ex)
                {
                    int engineNumber = engine == 0 ? 2 : 1;
                    Toast.MakeText(ReferencingActivity, string.Format(ReferencingActivity.GetString(Resource.String.engine_and_fiber_type_not_supported), engineNumber, fiberType), ToastLength.Long).Show();
                    return;
                }
                var mpoPolarity = SpinnerContentWrapper<MpoPolarity>.Unwrap(_mpoPolarity.SelectedItem);
                ReferencingActivity.StartReferencingSteps(selectedValue, fiberType, mpoPolarity, calCordLength);
                return;
            }
            else
            {
                // Every branch that does not return reaches the final StartReferencingSteps call
                // below.
            }

             // ConvertOneJumperReferencing never returns NONE in the shown code; a null or NONE
             // from the spinner is caught here before any referencing steps start.
             if (selectedValue == null || selectedValue == ReferencingMethod.NONE)
            {
                Toast.MakeText(ReferencingActivity, Resources.GetString(Resource.String.invalid_testmethod_fiber_selection), ToastLength.Short).Show();
                return;
            }
            //Start next step in referencing passing new variables
            ReferencingActivity.StartReferencingSteps(selectedValue, fiberType, calCordLength);
        }

        /// <summary>
        /// If an AggregateException surfaces, its inner exception is rethrown so the typed catch
        /// blocks in OnContinueClicked can match TestNotSupportedException and
        /// EngineDoesNotSupportTestException. An AggregateException without an inner exception is
        /// rethrown as it is.
        /// </summary>
        public async Task<ReferencingMethod> ConvertOneJumperReferencing(FiberType type, int engine, bool isMPO = false)
        {
            try
            {
                return await ConvertOneJumperReferencingAsync(type, engine, isMPO);
            }
            catch (AggregateException ex)
            {
                if(ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Maps a one-jumper request to a device-specific method from the engine modes of the
        /// connected unit. A unit with both modes allows singlemode fiber only on engine index 1
        /// and multimode fiber only on index 0. Such a unit returns a single-engine method, or
        /// ONE_JUMPER_MPO_DCQ for MPO. A multimode-only unit rejects singlemode fiber. Example:
        /// both modes, singlemode fiber, index 1 and not MPO give SINGLE_ENGINE_SM_ONE_JUMPER.
        /// </summary>
        public async Task<ReferencingMethod> ConvertOneJumperReferencingAsync(FiberType type, int engineIndex, bool isMPO)
        {
            bool hasSM = false;
            bool hasMM = false;

            var rogueDevice = await _rogueService.GetOltsDeviceAsync();
            foreach (var engine in rogueDevice.Engines)
            {
                // OR-accumulating means one engine of a mode is enough to set that mode's flag.
                hasSM |= engine.ModeType == Olts.EngineModeType.SINGLEMODE;
                hasMM |= engine.ModeType == Olts.EngineModeType.MULTIMODE;
            }

            if (hasMM && hasSM)
            {
                if(type.Mode == FiberMode.SINGLEMODE && engineIndex == 0)
                {
                    throw new EngineDoesNotSupportTestException("The selected engine cannot test SM");
                }

                if(type.Mode == FiberMode.MULTIMODE && engineIndex == 1)
                {
                    throw new EngineDoesNotSupportTestException("The selected engine cannot test MM");
                }

                if (isMPO)
                {
                    return ReferencingMethod.ONE_JUMPER_MPO_DCQ;
                }

                return (type.Mode == FiberMode.SINGLEMODE)
                    ? ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER
                    : ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER;
            }

            if (hasMM)
            {
                if (type.Mode == FiberMode.SINGLEMODE)
                {
                    throw new TestNotSupportedException("MM only unit cannot support SM tests");
                }

                return isMPO
                    ? ReferencingMethod.ONE_JUMPER_MPO_DMM
                    : ReferencingMethod.DUAL_ENGINE_MM_ONE_JUMPER;
            }

            // Reached when no engine is multimode, which covers singlemode-only units and units
            // with no engines.
            if (type.Mode == FiberMode.MULTIMODE)
            {
                throw new TestNotSupportedException("SM only unit cannot support MM tests");
            }

            return isMPO
                ? ReferencingMethod.ONE_JUMPER_MPO_DSM
                : ReferencingMethod.DUAL_ENGINE_SM_ONE_JUMPER;
        }

        public void SetDefaultValues(string fiberTypeId, TestMethod testMethod)
        {
            PreselectFiberType(fiberTypeId);
            SetTestMethod(testMethod);

            // Uses the same defaults as OnTestMethodItemSelected: 0.3 for THREE_JUMPER_MPO and 2.0
            // for every other test method.
            _calCordLength.Text = (testMethod == TestMethod.THREE_JUMPER_MPO) ? "0.3" : "2.0";
        }

        public void PreselectFiberType(string fiberTypeId)
        {
            // A null or empty id keeps the current spinner selection.
            if(string.IsNullOrEmpty(fiberTypeId))
            {
                return;
            }

            // The position is an index into FiberType.Values, the same list BindFiberType wraps,
            // so it lines up with the spinner entries.
            var position = FiberType.Values.IndexOf(FiberType.ForId(fiberTypeId));
            _fiberType.SetSelection(position);
        }
        #endregion
    }
}
