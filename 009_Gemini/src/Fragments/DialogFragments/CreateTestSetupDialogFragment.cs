/*
 * Runs a two-step dialog that builds a TestSetup. Step one collects a name, a fiber mode and a
 * test type. Next checks the name, hides step one and shows one type-specific view, seeding it
 * with limits from the limit repository and a filtered list of test methods. That view becomes
 * _currentTypeView, which Save validates and uses to fill the new setup. A successful save shows a
 * toast, raises Dismissed with the setup and closes the dialog. The Dismiss override unhooks the
 * button handlers and the handlers of the OLTS and certification views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared.Security;
using Gemini.Views;
using Gemini.Views.TestSetups;
using ViewHelpers = Gemini.Views.ViewHelpers;

namespace Gemini.Fragments.DialogFragments
{
    //  ReSharper disable once InconsistentNaming
    public class CreateTestSetupDialogFragment : BaseDialogFragment
    {
        //  ReSharper disable once InconsistentNaming
        private View _initialView;
        //  ReSharper disable once InconsistentNaming
        private EditText _nameEdit;
        //  ReSharper disable once InconsistentNaming
        private Button _cancelButton;
        //  ReSharper disable once InconsistentNaming
        private Button _nextButton;
        //  ReSharper disable once InconsistentNaming
        private Button _saveButton;
        //  ReSharper disable once InconsistentNaming
        private Spinner _testType;
        //  ReSharper disable once InconsistentNaming
        private Spinner _fiberMode;
        //  ReSharper disable once InconsistentNaming
        private CertTestSetupView _certFieldsView;
        //  ReSharper disable once InconsistentNaming
        private ITestSetupView _currentTypeView;
        //  ReSharper disable once InconsistentNaming
        private EfiTestSetupView _efiFieldsView;
        //  ReSharper disable once InconsistentNaming
        private OltsTestSetupView _oltsFieldsView;

        //  ReSharper disable once InconsistentNaming
        public event DialogEventHandler Dismissed;

        /// <summary>
        /// Supplies the standard and user-defined loss and ORL limits that OnNextClick passes to
        /// the OLTS or certification view.
        /// </summary>
        private readonly ILimitRepository _limitRepository;
        private readonly IOkDialogService _okDialogService;
        private readonly ISecurityManager _securityManager;

        //  ReSharper disable once UnusedMember.Global
        public CreateTestSetupDialogFragment() :
            this(ServiceLocator.Current.GetInstance<ISecurityManager>(), ServiceLocator.Current.GetInstance<IOkDialogService>(), ServiceLocator.Current.GetInstance<ILimitRepository>())
        { }

        /// <summary>
        /// Takes the three services directly; the parameterless constructor resolves the same three
        /// from the service locator.
        /// </summary>
        public CreateTestSetupDialogFragment(ISecurityManager securityManager, IOkDialogService okDialogService,
            ILimitRepository limitRepository)
        {
            _securityManager = securityManager;
            _okDialogService = okDialogService;
            _limitRepository = limitRepository;
        }

        //*this is overridden to create a two-step dialog box*
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // instantiate an AlertDialog.Builder with its constructor
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            // 1. Create the view that will be used for first-stage prompting
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_dialog_create_test_setup, null);
            string title =  Resources.GetString(Resource.String.txtTestSetup);
            builder.SetView(view);
            AlertDialog retVal = builder.Create();

            // The title is set on the created dialog rather than on the builder.
            retVal.SetTitle(title);

            BindFields(view);

            // These lines start the dialog in step one: all three type views and Save are hidden,
            // leaving the name, the spinners, Next and Cancel until Next succeeds. BindFields must
            // run first because it assigns these fields.
            _oltsFieldsView.Visibility = ViewStates.Gone;
            _efiFieldsView.Visibility = ViewStates.Gone;
            _certFieldsView.Visibility = ViewStates.Gone;
            _saveButton.Visibility = ViewStates.Gone;

            // The OK-dialog service is pointed at the hosting activity each time the dialog is
            // created.
            _okDialogService.SetContext(Activity);
            return retVal;
        }

        #region Private Methods

        /// <summary>
        /// Fills both spinners with wrapped value lists, locates every widget and type view in the
        /// inflated layout, selects the first entries and finally hooks up the buttons.
        /// </summary>
        private void BindFields(View view)
        {
            //  This style is not documented... Because Android.
            ArrayAdapter fiberModeAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_textview_dark, (System.Collections.IList)ViewHelpers.SpinnerContentWrapper<FiberMode>.Wrap(FiberMode.Values));
            fiberModeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            //  This style is not documented... Because Android.
            ArrayAdapter testTypeAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_textview_dark, (System.Collections.IList)ViewHelpers.SpinnerContentWrapper<TestType>.Wrap(TestType.Values));
            testTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            _nameEdit = view.FindViewById<EditText>(Resource.Id.txtFiberName);
            _fiberMode = view.FindViewById<Spinner>(Resource.Id.cboFiberMode);
            _testType = view.FindViewById<Spinner>(Resource.Id.cboTestType);

            _initialView = view.FindViewById<View>(Resource.Id.txvInitialView);
            _oltsFieldsView = view.FindViewById<OltsTestSetupView>(Resource.Id.viewOlts);
            _efiFieldsView = view.FindViewById<EfiTestSetupView>(Resource.Id.viewEfi);
            _certFieldsView = view.FindViewById<CertTestSetupView>(Resource.Id.viewCert);

            _saveButton = view.FindViewById<Button>(Resource.Id.btnSave);
            _nextButton = view.FindViewById<Button>(Resource.Id.btnNext);
            _cancelButton = view.FindViewById<Button>(Resource.Id.btnCancel);

            _fiberMode.Adapter = fiberModeAdapter;
            _testType.Adapter = testTypeAdapter;

            // Each spinner starts on the first value of its list, so Next and Save have a selected
            // item to unwrap without user input.
            _fiberMode.SetSelection(0);
            _testType.SetSelection(0);

            SetEventHandlers();
        }

        /// <summary>
        /// Save becomes visible only after Next has succeeded, so _currentTypeView is set by the
        /// time this runs. Any view other than OLTS is saved as soon as IsValid passes. An invalid
        /// view only triggers the toast, and the dialog stays open.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            HideKeyboard();
            if (_currentTypeView.IsValid())
            {
                var oltsView = _currentTypeView as OltsTestSetupView;
                if (oltsView == null)
                {
                    CreateTestSetupAndDismiss();
                    return;
                }

                // Both checks run before the branch. If both fail, the missing-selection message
                // and its yes/no buttons win over the invalid-values wording. For example, when no
                // limit is selected, "yes" saves anyway and "no" returns to editing.
                var selectedLimitsInvalid = !oltsView.ValidateLimitSelection();
                var enteredValuesInvalid = !oltsView.ValidateLimitSet();

                if (selectedLimitsInvalid || enteredValuesInvalid)
                {
                    var message = selectedLimitsInvalid
                        ? Resources.GetString(Resource.String.reasonNoLimitSelected)
                        : Resources.GetString(Resource.String.reasonLimitValuesInvalid);
                    var title = Resources.GetString(Resource.String.limitWarning);

                    // The warning cannot be cancelled with the back button. The positive button
                    // saves and dismisses. The negative button does nothing, leaving the setup
                    // dialog open for changes.
                    new AlertDialog.Builder(Activity)
                                    .SetTitle(title)
                                    .SetMessage(message)
                                    .SetCancelable(false)
                                    .SetPositiveButton(Resources.GetString(selectedLimitsInvalid ? Resource.String.yes: Resource.String.lblUseValue), (s, v) => CreateTestSetupAndDismiss())
                                    .SetNegativeButton(Resources.GetString(selectedLimitsInvalid ? Resource.String.no : Resource.String.lblCustomValue), (s, v) => { })
                                    .Show();
                }
                else
                {
                    CreateTestSetupAndDismiss();
                }
               
            }
            else
                ShowInvalidToast();
        }

        /// <summary>
        /// The name must contain at least one non-whitespace character. For example, "  " trims to
        /// length 0 and shows the toast, while " A" passes. On success the dialog moves to step two
        /// and cannot go back.
        /// </summary>
        private void OnNextClick(object sender, EventArgs e)
        {
            ViewHelpers.SpinnerContentWrapper<TestType>.Unwrap(_testType.SelectedItem);
            FiberMode fiberMode = ViewHelpers.SpinnerContentWrapper<FiberMode>.Unwrap(_fiberMode.SelectedItem);

            if (_nameEdit.Text.Trim().Length >= 1)
            {
                _initialView.Visibility = ViewStates.Gone;
                _nextButton.Visibility = ViewStates.Gone;
                _saveButton.Visibility = ViewStates.Visible;

                TestType testType = ViewHelpers.SpinnerContentWrapper<TestType>.Unwrap(_testType.SelectedItem);

                // ORL is always removed from the selectable methods. SELF_REFERENCE is removed for
                // multimode fiber and also for any certification setup. A non-multimode OLTS setup
                // therefore keeps SELF_REFERENCE, while a non-multimode certification setup loses
                // it.
                var testMethods = TestMethod.Values.ToList();
                testMethods.Remove(TestMethod.ORL);
                //remove option to select self reference
                if (fiberMode == FiberMode.MULTIMODE) testMethods.Remove(TestMethod.SELF_REFERENCE);


                // OLTS gets the user-defined loss and ORL limits. Certification gets the standard
                // limits plus the user-defined ORL limits. Any other test type falls through to
                // the EFI view, which receives no initial values.
                if (testType == TestType.OLTS)
                {
                    var udLoss = _limitRepository.GetUserDefinedLossLimits();
                    var udOrl = _limitRepository.GetUserDefinedOrlLimits();
                    _oltsFieldsView.Visibility = ViewStates.Visible;
                    _oltsFieldsView.InitValues(fiberMode, udLoss, udOrl, testMethods);
                    _currentTypeView = _oltsFieldsView;
                }
                else if (testType == TestType.CERTIFICATION)
                {
                    var standardLimits = _limitRepository.GetStandardLimits();
                    var customizedOrlLimits = _limitRepository.GetUserDefinedOrlLimits();
                    testMethods.Remove(TestMethod.SELF_REFERENCE);

                    _certFieldsView.InitValues(fiberMode, standardLimits, customizedOrlLimits, testMethods);
                    _certFieldsView.Visibility = ViewStates.Visible;
                    _currentTypeView = _certFieldsView;
                }
                else
                {
                    _efiFieldsView.Visibility = ViewStates.Visible;
                    _currentTypeView = _efiFieldsView;
                }
            }
            else
                ShowInvalidToast();
        }

        /// <summary>
        /// Cancelling closes the dialog through the Dismiss override without raising Dismissed, so
        /// the caller receives no TestSetup.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            HideKeyboard();
            Dismiss();
        }

        /// <summary>
        /// The spinners are read again at save time, and the name is taken as typed, untrimmed, so
        /// " A" is stored with its leading space. The type view then writes its own fields onto the
        /// new setup.
        /// </summary>
        private TestSetup CreateTestSetup()
        {
            string name = _nameEdit.Text;
            FiberMode fiberMode = ViewHelpers.SpinnerContentWrapper<FiberMode>.Unwrap(_fiberMode.SelectedItem);
            TestType testType = ViewHelpers.SpinnerContentWrapper<TestType>.Unwrap(_testType.SelectedItem);

            TestSetup retVal = TestSetup.CreateTestSetup();
            retVal.Name = name;
            retVal.FiberMode = fiberMode;
            retVal.Type = testType;
            _currentTypeView.PopulateTestSetup(retVal);
            return retVal;
        }

        /// <summary>
        /// Used both for a blank name in step one and for a type view that fails IsValid in step
        /// two.
        /// </summary>
        private void ShowInvalidToast()
        {
            string message = Resources.GetString(Resource.String.msgInvalidTestSetup);
            Toast.MakeText(Activity, message, ToastLength.Short).Show();
        }

        private void SetEventHandlers()
        {
            _saveButton.Click += OnSaveClick;
            _nextButton.Click += OnNextClick;
            _cancelButton.Click += OnCancelClick;
        }

        /// <summary>
        /// The null checks let this run even when BindFields has not assigned the fields. Only the
        /// OLTS and certification views are asked to drop their handlers.
        /// </summary>
        private void RemoveEventHandlers()
        {
            if (_saveButton != null) _saveButton.Click -= OnSaveClick;
            if (_nextButton != null) _nextButton.Click -= OnNextClick;
            if (_cancelButton != null) _cancelButton.Click -= OnCancelClick;

            if (_oltsFieldsView != null)
            {
                _oltsFieldsView.RemoveEventHandlers();
            }

            if (_certFieldsView != null)
            {
                _certFieldsView.RemoveEventHandlers();
            }
        }

        #endregion

        /// <summary>
        /// Every close path goes through here, both Cancel and a successful save. Handlers are
        /// detached before the base dismissal so the buttons stop calling into this fragment.
        /// </summary>
        public override void Dismiss()
        {
            this.RemoveEventHandlers();
            base.Dismiss();
        }

        /// <summary>
        /// The setup is built before the toast and the event, so Dismissed subscribers receive a
        /// fully populated TestSetup while the dialog is still open. Dismissing comes last.
        /// </summary>
        private void CreateTestSetupAndDismiss()
        {
            TestSetup testSetup = CreateTestSetup();

            var toast = new CustomToastView(Activity);

            toast.Show(Resources.GetString(Resource.String.testSetupCreatedToast), this._nameEdit.Text);

            //  Pass it back to the caller and then close the dialog.
            Dismissed?.Invoke(this, testSetup);
            Dismiss();
        }

        //  ReSharper disable once InconsistentNaming
        public delegate bool DialogEventHandler(object sender, TestSetup testSetup);
    }
}
