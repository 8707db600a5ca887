/*
 * Dialog for creating or editing a fiber group. It inflates a form and fills it from the group. On
 * save it validates the input, writes it back into the same FiberGroup object, and then lets the
 * view model and the Dismissed subscriber decide whether the dialog closes. The fiber type spinner
 * and the MPO checkbox decide which EFI and OLTS/certification test setups are offered, and each
 * list is headed by a shared "none" entry. The Base8 polarity locks the end fiber field to 8, and
 * the view model can run the same validate-and-apply step through its SaveData callback.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Gemini.Services;
using Gemini.Shared.Security;
using Gemini.ViewModels;
using Gemini.Views.ViewHelpers;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Helpers;

namespace Gemini.Fragments.DialogFragments
{
    public class EditFiberGroupDialogFragment : BaseSupportDialogFragment
    {
        /// <summary>
        /// Subscribers receive the edited group and return whether the dialog may close. With
        /// several subscribers only the last one's return value counts, as for any multicast
        /// delegate with a result.
        /// </summary>
        public delegate bool DialogEventHandler(object sender, FiberGroup fiberGroup);
        public event DialogEventHandler Dismissed;
        public event EventHandler Cancelled;
        private Button _cancelButton;
        private EditText _connectionCountEdit;
        private Spinner _efiTestSetupEdit;
        private EditText _endFiberEdit, _end1FiberEdit, _end2FiberEdit;
        /// <summary>
        /// The group is edited in place: a successful save overwrites its fields directly, so the
        /// caller sees the changes through its own reference.
        /// </summary>
        private readonly FiberGroup _fiberGroup;
        private EditText _fiberNameEdit;
        private Spinner _fiberTypeEdit;
        private CheckBox _mpoEnabled;
        private Spinner _mpoCustomPolarityEdit;
        private TableRow _tableRowCustomPolarityType;
        private readonly IOkDialogService _okDialogService;
        private Spinner _oltsTestSetupEdit;
        private Button _saveButton;
        private readonly ISecurityManager _securityManager;
        private EditText _spliceCountEdit;
        private EditText _startFiberEdit;
        /// <summary>
        /// True when adding a new group. The fiber type spinner then offers every type, and the
        /// success toast reports creation instead of an update.
        /// </summary>
        private bool _create;
        /// <summary>
        /// Static sentinel shared by every instance. It heads both test-setup lists to mean "no
        /// setup" and is never added to the group.
        /// </summary>
        private static readonly TestSetup TEST_SETUP_NONE = new TestSetup();
        private readonly ITestSetupRepository _testSetupRepository;
        private List<Binding> _bindings;
        public EditFiberGroupDialogViewModel ViewModel { get; set; }
        private readonly string _title;
        
        /// <summary>
        /// Android re-creates fragments through a public parameterless constructor. An instance
        /// built this way has no fiber group, so OnCreateDialog dismisses it.
        /// </summary>
        public EditFiberGroupDialogFragment() { }

        [PreferredConstructor]
        public EditFiberGroupDialogFragment(ITestSetupRepository testSetupRepository, FiberGroup fiberGroup, bool create, Activity activity)
        {
            // Each construction rewrites the shared sentinel's Uid and localized Name.
            TEST_SETUP_NONE.Uid = "NONE";
            TEST_SETUP_NONE.Name = activity.Resources.GetString(Resource.String.test_setup_manager_no_test_setups);
            _testSetupRepository = testSetupRepository;
            _fiberGroup = fiberGroup;
            _title = create ? activity.Resources.GetString(Resource.String.fiber_list_add_button) : activity.Resources.GetString(Resource.String.fiber_edit_label);
            _create = create;
            _securityManager = ServiceLocator.Current.GetInstance<ISecurityManager>();
            _okDialogService = ServiceLocator.Current.GetInstance<IOkDialogService>();
            ViewModel = ServiceLocator.Current.GetInstance<EditFiberGroupDialogViewModel>();
            // Lets the view model run the same validate-and-apply step as the save button and read
            // the result from OkToContinue.
            ViewModel.SaveData = ApplyFiberGroupChangesVM;
            ViewModel.EditFGCaller = activity;
        }
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Without a group there is nothing to bind, so the dialog is closed and no Dialog is
            // returned.
            if (_fiberGroup == null)
            {
                Dismiss();
                return null;
            }

            var builder = new AlertDialog.Builder(Activity);
            var view = ((Activity)Activity).LayoutInflater.Inflate(Resource.Layout.fragment_edit_fergroup, null);
            builder.SetView(view);
            var dialog = builder.Create();
            dialog.SetTitle(_title);

            // Fields must be looked up and wired before SetFieldValues writes into them.
            BindFields(view);
            SetFieldValues();
            _okDialogService.SetContext(Activity);
            
            return dialog;
        }


        protected internal virtual void ApplyFiberGroupChangesVM()
        {
            ViewModel.OkToContinue = ApplyFiberGroupChanges();
        }

        /// <summary>
        /// Reads the form and validates it. Only when every check passes are the values copied into
        /// the group; on failure the group is left untouched and false is returned.
        /// </summary>
        protected internal virtual bool ApplyFiberGroupChanges()
        {
            (long startFiber, long fiberCount) = FiberGroup.CalculateStartAndCount(_startFiberEdit.Text, _endFiberEdit.Text);

            // An unchecked MPO box always stores the NONE polarity, whatever the custom spinner
            // shows.
            string mpoPolarity = _mpoEnabled.Checked 
                ? SpinnerContentWrapper<MpoPolarity>.Unwrap(_mpoCustomPolarityEdit.SelectedItem).Id 
                : MpoPolarity.NONE.Id;

            FiberType fiberType = SpinnerContentWrapper<FiberType>.Unwrap(_fiberTypeEdit.SelectedItem);
            string fiberName = _fiberNameEdit.Text;
            long connectionCount = 0;
            long spliceCount = 0;
            var efiTestSetup = SpinnerContentWrapper<TestSetup>.Unwrap(_efiTestSetupEdit.SelectedItem);
            var oltsTestSetup = SpinnerContentWrapper<TestSetup>.Unwrap(_oltsTestSetupEdit.SelectedItem);

            // Checks stop at the first failure: a non-empty name, a known polarity, integer
            // connection and splice counts, a start fiber from 0 to 999, a positive count, and
            // non-empty end names. For example, a splice count of "x" fails TryParse, so ok is
            // false and nothing is written.
            bool ok = fiberName.Length >= 1 &&
                      MpoPolarity.ForId(mpoPolarity) != null &&
                      long.TryParse(_connectionCountEdit.Text, out connectionCount) &&
                      long.TryParse(_spliceCountEdit.Text, out spliceCount) &&
                      startFiber >= 0 && startFiber < 1000 &&
                      fiberCount > 0 && startFiber < 1000 &&
                      _end1FiberEdit.Text.Length > 0 &&
                      _end2FiberEdit.Text.Length > 0;
            if (ok)
            {
                _fiberGroup.Name = fiberName;
                _fiberGroup.StartFiber = startFiber;
                _fiberGroup.FiberCount = fiberCount;
                _fiberGroup.MpoPolarity = mpoPolarity;
                _fiberGroup.FiberType = fiberType;
                _fiberGroup.ConnectionCount = connectionCount;
                _fiberGroup.SpliceCount = spliceCount;
                _fiberGroup.End1Name = _end1FiberEdit.Text;
                _fiberGroup.End2Name = _end2FiberEdit.Text;
                // The setup list is rebuilt from scratch, so a setup now set to "none" is dropped.
                _fiberGroup.TestSetups = new List<TestSetup>();
                
                // The sentinel only stands for an empty choice and is never stored.
                if (efiTestSetup != TEST_SETUP_NONE) { _fiberGroup.TestSetups.Add(efiTestSetup); }
                if (oltsTestSetup != TEST_SETUP_NONE) { _fiberGroup.TestSetups.Add(oltsTestSetup); }
            }
            return ok;
        }

        private void BindFields(View view)
        {
            // Editing keeps the group within its current fiber mode. SetFieldValues must take its
            // selection index from this same list, or the wrong entry would be shown.
            List<FiberType> fiberTypes;
            if (_create)
                fiberTypes = FiberType.Values;
            else if (_fiberGroup.FiberType.Mode == FiberMode.MULTIMODE)
                fiberTypes = FiberType.Values_MM;
            else
                fiberTypes = FiberType.Values_SM;
            var fiberTypeAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_item_content_fiber_group, SpinnerContentWrapper<FiberType>.Wrap(fiberTypes));
            fiberTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var fiberPolarityAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_item_content_fiber_group, SpinnerContentWrapper<MpoPolarity>.Wrap(MpoPolarity.CustomValues));
            fiberPolarityAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);


            _fiberNameEdit = view.FindViewById<EditText>(Resource.Id.fiber_name);
            _startFiberEdit = view.FindViewById<EditText>(Resource.Id.start_fiber);
            _endFiberEdit = view.FindViewById<EditText>(Resource.Id.end_fiber);
            _connectionCountEdit = view.FindViewById<EditText>(Resource.Id.connection_count);
            _spliceCountEdit = view.FindViewById<EditText>(Resource.Id.splice_count);
            _tableRowCustomPolarityType = view.FindViewById<TableRow>(Resource.Id.row_custom_type);
            _mpoEnabled = view.FindViewById<CheckBox>(Resource.Id.mpo_enabled);
            // Toggling MPO shows or hides the polarity row and rebuilds the setup lists, since the
            // OLTS list is filtered by whether a setup's test method is MPO.
            _mpoEnabled.CheckedChange += (sender, e) =>
            {
                _tableRowCustomPolarityType.Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Gone;
                OnFiberTypeChanged();
            };
            _mpoCustomPolarityEdit = view.FindViewById<Spinner>(Resource.Id.mpo_custom_polarity);
            _mpoCustomPolarityEdit.Adapter = fiberPolarityAdapter;
            // Any polarity pick re-evaluates the Base8 lock on the end fiber field.
            _mpoCustomPolarityEdit.ItemSelected += (sender, e) =>
            {
                FiberRestrictionForBase8();
            };
            _fiberTypeEdit = view.FindViewById<Spinner>(Resource.Id.fiber_type);
            // Each fiber type pick rebuilds both test-setup spinners for that type.
            _fiberTypeEdit.ItemSelected += (sender, e) => OnFiberTypeChanged();

            _fiberTypeEdit.Adapter = fiberTypeAdapter;
            _efiTestSetupEdit = view.FindViewById<Spinner>(Resource.Id.efi_setup);
            _oltsTestSetupEdit = view.FindViewById<Spinner>(Resource.Id.olts_setup);
            _end1FiberEdit = view.FindViewById<EditText>(Resource.Id.end1_fibers);
            _end2FiberEdit = view.FindViewById<EditText>(Resource.Id.end2_fibers);

            _saveButton = view.FindViewById<Button>(Resource.Id.save_button);
            _saveButton.Click += (sender, e) =>
            {
                HideKeyboard();
                //Error if Certification TestSetup selected and user doesn't have permission
                var selectedTestSetup = SpinnerContentWrapper<TestSetup>.Unwrap(_oltsTestSetupEdit.SelectedItem);
                // Only the OLTS spinner lists certification setups, so only its selection is
                // checked. A refusal shows a message before anything is applied, leaving the group
                // and the dialog as they were.
                if (selectedTestSetup.Type == TestType.CERTIFICATION && !_securityManager.CheckAccess(PermissionManifest.Olts.UseCertificationTestSetups))
                {
                    _okDialogService.ShowDialog(Resources.GetString(Resource.String.global_msg_restricted_permission), string.Format("{0} {1}", Resources.GetString(Resource.String.user_permission_information), Resources.GetString(Resource.String.user_permission_remediation)), () => { });
                    return;
                }

                // The group is written here, before the view model check, so CheckForTestSetups
                // sees the new values; they stay written even if a later step keeps the dialog
                // open.
                bool valid = ApplyFiberGroupChanges();
                if (!valid)
                {                  
                    Toast.MakeText(Activity, Activity.Resources.GetString(Resource.String.fiber_list_message_error_saving), ToastLength.Short).Show();
                }
                else
                {
                    // The view model has the final say on the test setups, and the success toast
                    // appears only when it agrees.
                    valid = ViewModel.CheckForTestSetups(_fiberGroup,_create, this);

                    if (valid)
                    {
                        var toast = new Views.CustomToastView(Activity);
                        toast.Show(Resources.GetString(_create ? Resource.String.fiber_list_message_created : Resource.String.fiber_list_message_updated), _fiberNameEdit.Text);
                    }
                }              

                // The subscriber runs only after a valid save and can still keep the dialog open
                // by returning false. With no subscriber, a valid save simply closes it.
                if (valid && Dismissed != null)
                {
                    valid = Dismissed(this, _fiberGroup);

                }

                if (valid)
                {
                    Dismiss();
                }                   
            };

            _cancelButton = view.FindViewById<Button>(Resource.Id.cancel_button);
            _cancelButton.Click += (sender, e) =>
            {
                // Cancelled is raised before closing, and the form values are never applied to the
                // group.
                if (Cancelled != null)
                    Cancelled(this, EventArgs.Empty);
                HideKeyboard();
                Dismiss();
            };
        }

        /// <summary>
        /// Raises Dismissed with this dialog's group. With no subscriber it returns true, as if the
        /// close were approved.
        /// </summary>
        public bool RunDismissed()
        {
            return Dismissed == null || Dismissed(this, _fiberGroup);
        }

        private void SetBindings()
        {
            _bindings = new List<Binding>();
        }


        private void FiberRestrictionForBase8()
        {
            var polaritySelect = SpinnerContentWrapper<MpoPolarity>.Unwrap(_mpoCustomPolarityEdit.SelectedItem);
            // Base8 fixes the end fiber at 8 and locks the field. Any other polarity only unlocks
            // it and leaves the text as it was.
            if (polaritySelect.Id.Equals(MpoPolarity.Base8.Id))
            {
                _endFiberEdit.Enabled = false;
                _endFiberEdit.Text = "8";
            }
            else
            {
                _endFiberEdit.Enabled = true;
            }
        }

        /// <summary>
        /// Copies the group into the form. A field is rewritten only when its text differs and it
        /// has no focus, so text the user is typing is kept.
        /// </summary>
        private void SetFieldValues()
        {
            var fiberType = _fiberGroup.FiberType;
            var currentPolarity = MpoPolarity.ForId(_fiberGroup.MpoPolarity);
            string startFiberString = $"{_fiberGroup.StartFiber}";
            string endFiberString = $"{_fiberGroup.EndFiber}";
            string connectionCountString = $"{_fiberGroup.ConnectionCount}";
            string spliceCountString = $"{_fiberGroup.SpliceCount}";

            if (_fiberNameEdit.Text != _fiberGroup.Name && !_fiberNameEdit.HasFocus)
                _fiberNameEdit.Text = _fiberGroup.Name;
            if (_startFiberEdit.Text != startFiberString && !_startFiberEdit.HasFocus)
                _startFiberEdit.Text = startFiberString;
            if (_endFiberEdit.Text != endFiberString && !_endFiberEdit.HasFocus)
                _endFiberEdit.Text = endFiberString;
            if (_connectionCountEdit.Text != connectionCountString && !_connectionCountEdit.HasFocus)
                _connectionCountEdit.Text = connectionCountString;
            if (_spliceCountEdit.Text != spliceCountString && !_spliceCountEdit.HasFocus)
                _spliceCountEdit.Text = spliceCountString;
            if (_end1FiberEdit.Text != _fiberGroup.End1Name && !_end1FiberEdit.HasFocus)
                _end1FiberEdit.Text = _fiberGroup.End1Name;
            if (_end2FiberEdit.Text != _fiberGroup.End2Name && !_end2FiberEdit.HasFocus)
                _end2FiberEdit.Text = _fiberGroup.End2Name;

            // The index must come from the list BindFields gave the adapter; for example, a
            // multimode group being edited uses its position in Values_MM.
            _fiberTypeEdit.SetSelection(_create
                ? FiberType.Values.IndexOf(fiberType)
                : _fiberGroup.FiberType.Mode == FiberMode.MULTIMODE
                    ? FiberType.Values_MM.IndexOf(fiberType)
                    : FiberType.Values_SM.IndexOf(fiberType));

            // Only these four polarities turn the MPO box on. Any other id, including NONE, leaves
            // it off with the polarity row hidden.
            if (currentPolarity.Id.Equals(MpoPolarity.A.Id) ||
                currentPolarity.Id.Equals(MpoPolarity.B.Id) ||
                currentPolarity.Id.Equals(MpoPolarity.C.Id) ||
                currentPolarity.Id.Equals(MpoPolarity.Base8.Id))
            {
                _mpoEnabled.Checked = true;
                _mpoCustomPolarityEdit.SetSelection(MpoPolarity.CustomValues.IndexOf(currentPolarity));
                _tableRowCustomPolarityType.Visibility = ViewStates.Visible;
            }
            else
            {
                _mpoEnabled.Checked = false;
                _tableRowCustomPolarityType.Visibility = ViewStates.Gone;
            }
            // Run last so a stored Base8 polarity locks the end fiber field as soon as the form
            // appears.
            FiberRestrictionForBase8();
        }

        /// <summary>
        /// Rebuilds both test-setup spinners for the selected fiber type, then reselects the
        /// group's stored setups where they appear in the new lists.
        /// </summary>
        private void OnFiberTypeChanged()
        {
            var fiberType = SpinnerContentWrapper<FiberType>.Unwrap(_fiberTypeEdit.SelectedItem);
            var efiTestSetups = _testSetupRepository
                .List(TestType.EFI, fiberType)
                .ToList();
        
            // The sentinel goes first so spinner positions match list indexes, with position 0
            // meaning no setup.
            efiTestSetups.Insert(0, TEST_SETUP_NONE);
            ArrayAdapter efiTestSetupAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_item_content_fiber_group, SpinnerContentWrapper<TestSetup>.Wrap(efiTestSetups));
            efiTestSetupAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _efiTestSetupEdit.Adapter = efiTestSetupAdapter;

            var allOltsSetups = _testSetupRepository.List(TestType.OLTS, fiberType);
            var certOltsSetups = _testSetupRepository.List(TestType.CERTIFICATION, fiberType);
            bool isMpo = _mpoEnabled.Checked;
            // OLTS setups come before certification ones, and both are kept only when their test
            // method's MPO-ness matches the checkbox. With MPO checked, non-MPO setups are left
            // out.
            var oltsAndCertTestSetups = allOltsSetups.Where(x => x.TestMethod.IsMpo() == isMpo).ToList()
                .Concat(certOltsSetups.Where(x => x.TestMethod.IsMpo() == isMpo).ToList()).ToList();
            oltsAndCertTestSetups.Insert(0, TEST_SETUP_NONE);
            var oltsTestSetupAdapter = new ArrayAdapter(Activity, Resource.Layout.spinner_item_content_fiber_group, SpinnerContentWrapper<TestSetup>.Wrap(oltsAndCertTestSetups));
            oltsTestSetupAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _oltsTestSetupEdit.Adapter = oltsTestSetupAdapter;

            // oltsSetup holds the group's EFI setup, which preselects the EFI spinner.
            var oltsSetup = _fiberGroup.GetTestSetup(TestType.EFI);
            if (oltsSetup != null)
            {
                var idx = efiTestSetups.IndexOf(oltsSetup);
                // A stored setup missing from the rebuilt list, such as one for another fiber
                // type, leaves the spinner where the new adapter put it.
                if (idx != -1)
                {
                    _efiTestSetupEdit.SetSelection(idx);
                }
            }

            // For the OLTS spinner, a certification setup is preferred over a plain OLTS one, and
            // efiSetup holds that choice.
            var efiSetup = _fiberGroup.GetTestSetup(TestType.CERTIFICATION) ?? _fiberGroup.GetTestSetup(TestType.OLTS);
            if (efiSetup != null)
            {
                var idx = oltsAndCertTestSetups.IndexOf(efiSetup);
                if (idx != -1)
                {
                    _oltsTestSetupEdit.SetSelection(idx);
                }
            }
        }
    }
}
