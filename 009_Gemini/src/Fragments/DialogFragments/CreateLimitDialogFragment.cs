/*
 * Screen, registered as an Android activity, where the user defines a custom test limit: a name, a
 * fiber type, an optional maximum length and one kind of loss threshold with values per
 * wavelength. OnCreate binds the views and then shows only the input group of the checked
 * threshold radio button and only the wavelength rows listed for the selected fiber type. Changing
 * the radio group or the spinner runs these visibility steps again. Save checks every field and
 * marks each bad one with an error. It then builds a Limit from the inputs, stores it through the
 * repository taken from the service locator and closes the screen, while Cancel only closes.
 * Several methods pass the threshold kind between them as one of the strings "FiberLoss",
 * "TotalLoss", "ORLLoss" or "None".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Providers;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Utilities;
using Gemini.Views;
using Gemini.Views.ViewHelpers;

namespace Gemini.Fragments.DialogFragments
{
    [Activity(Label = "@string/add_limit", Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(LimitListActivity))]
    public class CreateLimitDialogFragment : BaseFragmentActivity
    {
        private RadioGroup _lossThreshold;
        private View _fiberLossFields;
        private View _totalLossFields;
        private View _orlLossFields;
        /// <summary>
        /// Threshold inputs keyed by wavelength, which lets DetermineLossThresholds and
        /// ShowWavelengthsForFiberType look them up with the values from _wavelengths.
        /// </summary>
        private Dictionary<long, EditText> _totalLossInputs;
        private Dictionary<long, EditText> _fiberLossInputs;
        private Dictionary<long, EditText> _orlLossInputs;
        private EditText _lossPerSplice;
        private EditText _lossPerConnector;
        private EditText _limitName;
        private EditText _maxLength;
        private Button _saveButton;
        private Button _cancelButton;
        /// <summary>
        /// Maps each fiber type to the wavelengths whose rows are shown and read for it; built once
        /// by InitWavelengthLookup.
        /// </summary>
        private Dictionary<FiberType, List<long>> _wavelengths;
        private FiberType _fiberType;
        private ILimitRepository _limitRepository;

        /// <summary>
        /// Resolves the repository that CreateLimitOrShowError saves the new limit to.
        /// </summary>
        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();

            _limitRepository = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILimitRepository>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout must be set before BindFields, because every bind step looks up views in
            // it.
            SetContentView(Resource.Layout.fragment_limit_single);

            // _fiberType and _wavelengths must be set before ShowWavelengthsForFiberType runs,
            // since it indexes the lookup with the current fiber type; SMF holds until the
            // spinner's ItemSelected handler replaces it.
            _fiberType = FiberType.SMF;
            _wavelengths = InitWavelengthLookup();
            // Binding comes before the two Show calls because they read the bound radio group and
            // input maps.
            BindFields();
            ShowLossThresholds();
            ShowWavelengthsForFiberType();
        }

        private void BindFields()
        {
            BindNameInput();
            BindFiberTypeSelection();
            BindMaxLength();
            BindLossTypeSelection();
            BindTotalLossInputs();
            BindFiberLossInputs();
            BindOrlLossInputs();
            BindConfirmButton();
        }

        private void BindNameInput()
        {
            _limitName = FindViewById<EditText>(Resource.Id.limit_properties_name);
        }

        private void BindMaxLength()
        {
            _maxLength = FindViewById<EditText>(Resource.Id.limit_properties_max_length);
            // This only changes the keyboard offered; the typed text is still checked by
            // ValidateIsNumberOrNothing on save.
            _maxLength.SetRawInputType(InputTypes.ClassNumber);
        }

        private void BindLossTypeSelection()
        {
            _lossThreshold = FindViewById<RadioGroup>(Resource.Id.limit_properties_threshold);
            // Switching the threshold kind changes which group is visible, so the wavelength rows
            // are refreshed along with it.
            _lossThreshold.CheckedChange += (sender, e) =>
            {
                ShowLossThresholds();
                ShowWavelengthsForFiberType();
            };
        }

        private void BindFiberTypeSelection()
        {
            // Values are wrapped for display in the spinner; the ItemSelected handler unwraps the
            // selected item back to a FiberType.
            var items = SpinnerContentWrapper<FiberType>.Wrap(FiberType.Values);
            var adapter = new ArrayAdapter(
                BaseContext,
                Resource.Layout.spinner_view,
                (System.Collections.IList)items
            );
            adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var fiberType = FindViewById<Spinner>(Resource.Id.limit_properties_fibertype);
            fiberType.Adapter = adapter;
            fiberType.SetSelection(0);
            fiberType.ItemSelected += (sender, e) =>
            {
                // Keeps _fiberType in step with the spinner so that saving and the wavelength rows
                // follow the user's choice.
                _fiberType = SpinnerContentWrapper<FiberType>.Unwrap(fiberType.SelectedItem);
                ShowWavelengthsForFiberType();
            };
        }

        private void BindConfirmButton()
        {
            _saveButton = FindViewById<Button>(Resource.Id.button_save);
            _cancelButton = FindViewById<Button>(Resource.Id.button_cancel);

            _saveButton.Click += (sender, e) => CreateLimitOrShowError();
            _cancelButton.Click += (sender, e) => Finish();
        }

        /// <summary>
        /// Splice and connector loss inputs belong to the fiber-loss group and are only checked and
        /// read when that threshold kind is checked.
        /// </summary>
        private void BindFiberLossInputs()
        {
            _fiberLossFields = FindViewById(Resource.Id.input_group_fiberloss);
            _fiberLossInputs = new Dictionary<long, EditText>();
            _fiberLossInputs[850L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_shortwavelengthof2);
            _fiberLossInputs[1300L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_o1wavelength);
            _fiberLossInputs[1310L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_o2wavelength);
            _fiberLossInputs[1490L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_ewavelength);
            _fiberLossInputs[1550L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_swavelength);
            _fiberLossInputs[1625L] = FindViewById<EditText>(Resource.Id.limit_properties_fiberlosses_cwavelength);
            _lossPerSplice = FindViewById<EditText>(Resource.Id.edit_text_loss_per_splice);
            _lossPerConnector = FindViewById<EditText>(Resource.Id.edit_text_loss_per_connector);
        }

        private void BindTotalLossInputs()
        {
            _totalLossFields = FindViewById(Resource.Id.input_group_lossbudget);
            _totalLossInputs = new Dictionary<long, EditText>();
            _totalLossInputs[850L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_shortwavelengthof2);
            _totalLossInputs[1300L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_o1wavelength);
            _totalLossInputs[1310L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_o2wavelength);
            _totalLossInputs[1490L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_ewavelength);
            _totalLossInputs[1550L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_swavelength);
            _totalLossInputs[1625L] = FindViewById<EditText>(Resource.Id.limit_properties_lossbudget_cwavelength);
        }

        /// <summary>
        /// The ORL map has only the four longer wavelengths, so for fiber types mapped to 850 and
        /// 1300 no ORL threshold is ever read. ShowWavelengthsForFiberType also never touches these
        /// rows.
        /// </summary>
        private void BindOrlLossInputs()
        {
            _orlLossFields = FindViewById(Resource.Id.input_group_orlloss);
            _orlLossInputs = new Dictionary<long, EditText>();
            _orlLossInputs[1310L] = FindViewById<EditText>(Resource.Id.limit_properties_orlminimum_o1wavelength);
            _orlLossInputs[1490L] = FindViewById<EditText>(Resource.Id.limit_properties_orlminimum_o2wavelength);
            _orlLossInputs[1550L] = FindViewById<EditText>(Resource.Id.limit_properties_orlminimum_ewavelength);
            _orlLossInputs[1625L] = FindViewById<EditText>(Resource.Id.limit_properties_orlminimum_swavelength);
        }

        /// <summary>
        /// Each validator sets its own field's error, so a failure only needs the general toast; on
        /// success the toast shows the limit name and the screen closes.
        /// </summary>
        private void CreateLimitOrShowError()
        {
            if (ValidateFields())
            {
                _limitRepository.Save(CreateLimit(), true);
                CustomToastView toast = new CustomToastView(BaseContext);
                toast.Show(Resources.GetString(Resource.String.limit_created), _limitName.Text);
                Finish();
            }
            else
            {
                ShowInvalidToast(Resources.GetString(Resource.String.form_validation_failed));
            }
        }

        /// <summary>
        /// Only called after ValidateFields has passed, which is what keeps the Double.Parse calls
        /// here from meeting text that cannot be parsed.
        /// </summary>
        private Limit CreateLimit()
        {
            var limit = new Limit();
            limit.Id = ClientUidFactory.Uid();
            limit.Name = _limitName.Text.Trim();
            limit.FiberType = _fiberType;
            var maxLength = _maxLength.Text.Trim();
            // An empty maximum length leaves MaxLength unset. Otherwise it is rounded to a whole
            // number with Math.Round's default to-even rule, so "152.6" gives 153 and "152.5"
            // gives 152.
            if (maxLength.Length > 0)
                limit.MaxLength = Math.Round(Double.Parse(maxLength, System.Globalization.CultureInfo.InvariantCulture));
            limit.LossThresholdType = DetermineLossThresholdType();
            limit.LossThresholds = DetermineLossThresholds(limit.LossThresholdType);
            limit.LossPerSplice = LossPerSplice();
            limit.LossPerConnector = LossPerConnector();
            limit.LastUpdated = Timestamp.CurrentTimestamp();
            limit.Local = true;
            limit.IsCustomTestLimit = true;
            // For fiber loss the test-cord losses toward both ends are copied from the
            // per-connector loss.
            if (limit.LossThresholdType == "FiberLoss")
            {
                limit.CalculationToUse = "Calc_201711";
                limit.LossPerTestCordToFUT = limit.LossPerConnector;
                limit.LossPerTestCordToTC = limit.LossPerConnector;
            }
            // Every test method except ORL is listed as supported, stored by its Id.
            var refMethods = TestMethod.Values.Where(a => a != TestMethod.ORL).Select(d => d.Id).ToList();
            limit.ReferenceMethodsSupported = refMethods;
            limit.Obsolete = false;

            return limit;
        }

        /// <summary>
        /// Each validator call is written before "&amp;&amp; ok", so it runs even after an earlier
        /// field has failed and every bad field gets its error marker in one pass.
        /// </summary>
        private bool ValidateFields()
        {
            bool ok = ValidateNotEmpty(_limitName, Resources.GetString(Resource.String.limit_name_cant_be_empty));
            ok = ValidateIsNumberOrNothing(_maxLength, Resources.GetString(Resource.String.invalid_maximum_length)) && ok;

            if (IsFiberLoss())
            {
                ok = ValidateIsNumber(_lossPerConnector, Resources.GetString(Resource.String.invalid_loss_per_connector)) && ok;
                ok = ValidateIsNumber(_lossPerSplice, Resources.GetString(Resource.String.invalid_loss_per_splice)) && ok;
            }

            // The radio buttons are exclusive, so at most one branch below replaces the list.
            // Every input in the chosen group is checked, including rows hidden for the current
            // fiber type, and with no threshold kind checked no input is checked.
            var inputs = new List<EditText>();
            if (IsFiberLoss())
                inputs = _fiberLossInputs.Values.ToList();
            if (IsTotalLoss())
                inputs = _totalLossInputs.Values.ToList();
            if (IsORLLoss())
                inputs = _orlLossInputs.Values.ToList();

             inputs.ForEach(editText =>
                ok = ValidateIsNumberOrNothing(editText, this.Resources.GetString(Resource.String.invalid_number)) && ok
            );

            return ok;
        }

        /// <summary>
        /// Empty or whitespace-only text passes, for example "" or "  ", while "abc" sets the
        /// error. A passing field keeps any error that was set earlier.
        /// </summary>
        private static bool ValidateIsNumberOrNothing(EditText input, String errorMessage)
        {
            var text = input.Text.Trim();
            double result;
            // Validation uses the same number style as the later parsing, so text accepted here
            // parses the same way on save.
            bool ok = text.Length == 0 || Double.TryParse(text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result);
            if (!ok)
                input.Error = errorMessage;

            return ok;
        }

        private bool ValidateIsNumber(EditText input, String errorMessage)
        {
            // Unlike ValidateIsNumberOrNothing, empty text fails here because TryParse rejects an
            // empty string.
            double result;
            bool ok = Double.TryParse(input.Text.Trim(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out result);
            if (!ok)
                input.Error = errorMessage;

            return ok;
        }

        private bool ValidateNotEmpty(EditText input, string errorMessage)
        {
            // Text made only of spaces counts as empty after Trim.
            if (input.Text.Trim().Length == 0)
            {
                input.Error = errorMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// If no radio button is checked, CheckedRadioButtonId is -1 and all three groups are
        /// hidden.
        /// </summary>
        private void ShowLossThresholds()
        {
            var checkedId = _lossThreshold.CheckedRadioButtonId;
            _fiberLossFields.Visibility = checkedId == Resource.Id.limit_properties_radioButton_fiberloss ? ViewStates.Visible : ViewStates.Gone;
            _totalLossFields.Visibility = checkedId == Resource.Id.limit_properties_radioButton_totalloss ? ViewStates.Visible : ViewStates.Gone;
            _orlLossFields.Visibility = checkedId == Resource.Id.limit_properties_radioButton_orlloss ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ShowWavelengthsForFiberType()
        {
            // Each input's parent view is hidden rather than the input itself, so whatever shares
            // that container disappears with it; after that, only the rows listed for the fiber
            // type are shown again.
            _totalLossInputs.Values.Concat(_fiberLossInputs.Values).ToList().Select(ViewParent).ToList().ForEach(parent => { parent.Visibility = ViewStates.Gone; });

            // For example OM3 leaves the 850 and 1300 rows visible in both the total-loss and
            // fiber-loss groups. A fiber type missing from the lookup makes this indexer throw
            // KeyNotFoundException.
            var wavelenths = _wavelengths[_fiberType];
            foreach (var wl in wavelenths)
            {
                ViewParent(_totalLossInputs[wl]).Visibility = ViewStates.Visible;
                ViewParent(_fiberLossInputs[wl]).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Casts the parent to View, so each input must sit inside a View container in the layout.
        /// </summary>
        private static View ViewParent(View view)
        {
            return (View)view.Parent;
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins; "None" is returned when no
        /// radio button is checked.
        /// </summary>
        private string DetermineLossThresholdType()
        {
            if (IsFiberLoss())
                return "FiberLoss";
            if (IsTotalLoss())
                return "TotalLoss";
            if (IsORLLoss())
                return "ORLLoss";

            return "None";
        }

        private double? LossPerSplice()
        {
            // Double.Parse with the invariant culture accepts surrounding spaces, so the text is
            // not trimmed first.
            if (IsFiberLoss())
                return Double.Parse(_lossPerSplice.Text, System.Globalization.CultureInfo.InvariantCulture);

            return null;
        }

        private double? LossPerConnector()
        {

            // Only fiber loss carries a connector loss. Empty text sets an error on the field and
            // gives null, while a value clears any earlier error.
            if (IsFiberLoss())
            {
                var lossPerConnector =_lossPerConnector.Text.Trim();
                if (lossPerConnector.Length < 1)
                {
                    _lossPerConnector.Error = Resources.GetString(Resource.String.no_loss_per_connector);
                    return null;
                }
                _lossPerConnector.Error = null;
                return Double.Parse(lossPerConnector, System.Globalization.CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Reads one value for each wavelength of the current fiber type from the group matching
        /// the threshold kind. Empty text counts as 0, and only values above 0 are kept. For
        /// example, SMF with total-loss inputs 1310 "1.5", 1550 "" and 1625 "0" gives {1310: 1.5}.
        /// With "None" no group is chosen and the result is empty.
        /// </summary>
        private Dictionary<long, double> DetermineLossThresholds(string lossThresholdType)
        {
            var wavelengths = _wavelengths[_fiberType];
            Dictionary<long, EditText> inputs = null;
            if (lossThresholdType == "TotalLoss")
                inputs = _totalLossInputs;
            if (lossThresholdType == "FiberLoss")
                inputs = _fiberLossInputs;
            if (lossThresholdType == "ORLLoss")
                inputs = _orlLossInputs;
            
            var thresholds = new Dictionary<long, double>();

            if (inputs != null)
                foreach (var wavelength in wavelengths)
                {
                    EditText input;
                    // Skips wavelengths that have no input in this group, such as 850 and 1300 in
                    // the ORL map.
                    if (!inputs.TryGetValue(wavelength, out input))
                        continue;
                    string text = input.Text;
                    double result = 0;
                    if (text.Length > 0)
                        result = Double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

                    if (result > 0)
                        thresholds[wavelength] = result;
                }

            return thresholds;
        }

        private bool IsTotalLoss()
        {
            return Resource.Id.limit_properties_radioButton_totalloss == _lossThreshold.CheckedRadioButtonId;
        }

        private bool IsFiberLoss()
        {
            return Resource.Id.limit_properties_radioButton_fiberloss == _lossThreshold.CheckedRadioButtonId;
        }

        private bool IsORLLoss()
        {
            return Resource.Id.limit_properties_radioButton_orlloss == _lossThreshold.CheckedRadioButtonId;
        }

        /// <summary>
        /// SMF, OS1 and OS2 share the wavelengths 1310, 1490, 1550 and 1625; MMF and OM1 to OM4
        /// share 850 and 1300. Every key used here must also exist in the total-loss and fiber-loss
        /// input maps, or ShowWavelengthsForFiberType throws.
        /// </summary>
        private static Dictionary<FiberType, List<long>> InitWavelengthLookup()
        {
            var lookup = new Dictionary<FiberType, List<long>>();
            lookup[FiberType.SMF] = new List<long> { 1310L, 1490L, 1550L, 1625L };
            lookup[FiberType.OS1] = new List<long> { 1310L, 1490L, 1550L, 1625L };
            lookup[FiberType.OS2] = new List<long> { 1310L, 1490L, 1550L, 1625L };

            lookup[FiberType.MMF] = new List<long> { 850L, 1300L };
            lookup[FiberType.OM1] = new List<long> { 850L, 1300L };
            lookup[FiberType.OM2] = new List<long> { 850L, 1300L };
            lookup[FiberType.OM3] = new List<long> { 850L, 1300L };
            lookup[FiberType.OM4] = new List<long> { 850L, 1300L };

            return lookup;
        }

        private void ShowInvalidToast(String message)
        {
            Toast.MakeText(BaseContext, message, ToastLength.Short).Show();
        }
    }
}
