/*
 * Opens one test setup: on first creation it reads the test type and setup id from the launching
 * intent, picks the details fragment for that type from the service locator, passes it the setup
 * id as a fragment argument and puts it in the content area.
 */
using Android.App;
using Android.OS;
using CommonServiceLocator;
using Gemini.Fragments;
using Gemini.Fragments.SetupTest;
using Gemini.Models.Constants;

namespace Gemini.Activities
{
    /// <summary>
    /// Shows one test setup, named in the launching intent, with the details fragment of its test
    /// type.
    /// </summary>
    [Activity(Label = "Test Setup", ParentActivity = typeof(TestSetupListActivity), Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TestSetupDetailsActivity : BaseFragmentActivity
    {
        /// <summary>
        /// Intent extra keys; PARAM_TEST_SETUP_ID is also the key of the argument handed to the
        /// fragment.
        /// </summary>
        public const string PARAM_TEST_SETUP_ID = "PARAM_TEST_SETUP_ID";
        public const string PARAM_TEST_TYPE = "PARAM_TEST_TYPE";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _titleText.Text = Resources.GetString(Resource.String.title_test_setups);

            // Skipped on re-creation, when the fragment manager restores the fragment together
            // with its arguments.
            if (savedInstanceState == null)
            {
                // Whatever TestType.ForId returns is compared only against CERTIFICATION and EFI
                // in CreateFragment.
                var fragment = CreateFragment(TestType.ForId(Intent.GetStringExtra(PARAM_TEST_TYPE)));
                var arguments = new Bundle();
                arguments.PutString(PARAM_TEST_SETUP_ID, Intent.GetStringExtra(PARAM_TEST_SETUP_ID));
                fragment.Arguments = arguments;
                SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, fragment).Commit();
            }
        }

        /// <summary>
        /// Any type other than certification or inspection is shown as an OLTS setup.
        /// </summary>
        private BaseFragment CreateFragment(TestType testType)
        {
            if (testType == TestType.CERTIFICATION)
            {
                return ServiceLocator.Current.GetInstance<TestSetupDetailsFragmentCert>();
            }
            if (testType == TestType.EFI)
            {
                return ServiceLocator.Current.GetInstance<TestSetupDetailsFragmentEFI>();
            }
            return ServiceLocator.Current.GetInstance<TestSetupDetailsFragmentOlts>();
        }
    }
}
