/*
 * Displays one OLTS test setup in the same way as the endface fragment, with more fields.
 * OnCreateView inflates the OLTS layout and keeps the shared main view plus eight text views.
 * OnResume loads the setup through the view model and copies its values into them. Two of those
 * values are flags and are turned into text on the way.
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
    /// Shows the details of one OLTS test setup, named by the fragment's arguments, read each time
    /// the fragment resumes.
    /// </summary>
    public class TestSetupDetailsFragmentOlts : BaseFragment
    {
        /// <summary>
        /// Set in OnCreateView and only read in OnResume, which relies on each id being present in
        /// fragment_test_setup_details_olts.
        /// </summary>
        private TestSetupDetailsMainView _mainView;
        private TextView _description;
        private TextView _limit;
        private TextView _direction;
        private TextView _testMethod;
        private TextView _loopSize;
        private TextView _runOltsTest;
        private TextView _runOrlTest;
        private TextView _orlLimit;

        public TestSetupDetailsViewModelOlts ViewModel { get; private set; }

        public TestSetupDetailsFragmentOlts(TestSetupDetailsViewModelOlts viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Inflates without attaching to the container (false), because the fragment manager adds
        /// the returned view itself.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_test_setup_details_olts, container, false);

            _mainView = view.FindViewById<TestSetupDetailsMainView>(Resource.Id.test_setup_details_main);
            _description = view.FindViewById<TextView>(Resource.Id.test_setup_details_description);
            _limit = view.FindViewById<TextView>(Resource.Id.test_setup_details_limit);
            _direction = view.FindViewById<TextView>(Resource.Id.test_setup_details_direction);
            _testMethod = view.FindViewById<TextView>(Resource.Id.test_setup_details_test_method);
            _loopSize = view.FindViewById<TextView>(Resource.Id.test_setup_details_loop_size);
            _runOltsTest = view.FindViewById<TextView>(Resource.Id.test_setup_details_run_olts);
            _runOrlTest = view.FindViewById<TextView>(Resource.Id.test_setup_details_run_orl);
            _orlLimit = view.FindViewById<TextView>(Resource.Id.test_setup_details_orl_limit);

            return view;
        }

        /// <summary>
        /// Reloads and redraws on each resume, so the fields always come from a fresh GetData call.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Arguments must carry the setup id. Init comes first, then GetData, which fills every
            // property read below.
            ViewModel.Init(Arguments.GetString(TestSetupDetailsActivity.PARAM_TEST_SETUP_ID));
            ViewModel.GetData();

            _mainView.SetupNameTextView.Text = ViewModel.TestName;
            _mainView.SetuptFiberTypeTextView.Text = ViewModel.FiberMode;
            _mainView.SetupTestTypeTextView.Text = ViewModel.TestType;
            _description.Text = ViewModel.TestDescription;
            _limit.Text = ViewModel.TestLimit;
            _direction.Text = ViewModel.TestDirection;
            _testMethod.Text = ViewModel.TestMethod;
            _loopSize.Text = ViewModel.LoopSize;
            // RunOLTSTest and RunORLTest are booleans, so they go through BoolToYesNoConverter to
            // become display text; every other field is already a string.
            _runOltsTest.Text = Converters.BoolToYesNoConverter.Convert(ViewModel.RunOLTSTest);
            _runOrlTest.Text = Converters.BoolToYesNoConverter.Convert(ViewModel.RunORLTest);
            _orlLimit.Text = ViewModel.OrlTestLimit;
        }
    }
}
