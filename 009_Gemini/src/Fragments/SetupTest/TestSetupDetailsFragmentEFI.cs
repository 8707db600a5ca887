/*
 * Displays one endface inspection test setup in two steps. OnCreateView inflates the layout and
 * keeps the shared main view plus three type-specific text views. OnResume runs later and fills
 * those same fields, so it depends on OnCreateView having found every one of them.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.ViewModels;
using Gemini.Views.TestSetups;

namespace Gemini.Fragments.SetupTest
{
    /// <summary>
    /// Shows the details of one endface inspection test setup, named by the fragment's arguments,
    /// read each time the fragment resumes.
    /// </summary>
    public class TestSetupDetailsFragmentEFI : BaseFragment
    {
        /// <summary>
        /// Found in OnCreateView and written in OnResume; any of them is null if the layout lacks
        /// its id.
        /// </summary>
        private TestSetupDetailsMainView _mainView;
        private TextView _endsToBeInspected;
        private TextView _passFailStandard;
        private TextView _pairMode;

        public TestSetupDetailsViewModelEFI ViewModel { get; private set; }

        public TestSetupDetailsFragmentEFI(TestSetupDetailsViewModelEFI viewModel)
        {
            ViewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_test_setup_details_efi, container, false);

            _mainView = view.FindViewById<TestSetupDetailsMainView>(Resource.Id.test_setup_details_main);
            _endsToBeInspected = view.FindViewById<TextView>(Resource.Id.test_setup_details_ends);
            _passFailStandard = view.FindViewById<TextView>(Resource.Id.test_setup_details_pass_fail_standard);
            _pairMode = view.FindViewById<TextView>(Resource.Id.test_setup_details_pair_mode);

            return view;
        }

        /// <summary>
        /// Runs on every return to the foreground, not once, so the displayed values are loaded
        /// afresh each time.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // The fragment must have been given arguments; with none, Arguments is null and this
            // line throws. Init has to come before GetData, which fills the properties read below.
            ViewModel.Init(Arguments.GetString(TestSetupDetailsActivity.PARAM_TEST_SETUP_ID));
            ViewModel.GetData();

            // The main view holds the name, fiber and test type, which both setup detail fragments
            // show; the lines after it are specific to endface inspection.
            _mainView.SetupNameTextView.Text = ViewModel.TestName;
            _mainView.SetuptFiberTypeTextView.Text = ViewModel.FiberMode;
            _mainView.SetupTestTypeTextView.Text = ViewModel.TestType;
            _endsToBeInspected.Text = ViewModel.EndsToBeInspected;
            _passFailStandard.Text = ViewModel.PassFailStandard;
            _pairMode.Text = ViewModel.PairMode;
        }
    }
}
