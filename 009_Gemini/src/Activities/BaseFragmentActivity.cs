using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Gemini.DependencyInjection;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Repository;
using Gemini.Services;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Base of the app's screens. Its OnCreate resolves the shared services before the subclass
    /// builds its views, and puts a title view in the action bar; it starts the project, fiber
    /// group, test, results, referencing and test setup screens with their launch parameters.
    /// </summary>
    public class BaseFragmentActivity : FragmentActivity
    {
        public const string PARAM_PROJECT_ID = "PARAM_PROJECT_ID";
        public const string PARAM_FIBER_GROUP_ID = "PARAM_FIBER_GROUP_ID";
        public const string PARAM_FIBER_GROUP_CREATE = "PARAM_FIBER_GROUP_CREATE";
        public const string PARAM_FIBER_ID = "PARAM_FIBER_ID";

        private readonly SimpleDI simpleDi = SimpleDI.Instance;

        /// <summary>
        /// The screen created or resumed last.
        /// </summary>
        public static BaseFragmentActivity CurrentFragmentActivity { get; private set; }

        protected IMessenger _messenger;
        protected ILogger _logger;
        protected TextView _titleText;
        protected IMenu _menu;
        protected ILoginViewModel _turboLoginViewModel;
        protected ILogoutViewModel _logoutViewModel;

        protected IAccountService MiteToAccountService { get; private set; }
        protected IProjectRepository ProjectRepositoryService { get; private set; }
        protected IFiberGroupRepository FiberGroupRepositoryService { get; private set; }
        protected ITestSetupRepository TestSetupRepositoryService { get; set; }
        protected IProjectManager ProjectManagerService { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CurrentFragmentActivity = this;
            InjectDependenciesAndInitialiseData();

            _titleText = new TextView(ActionBar.ThemedContext);
            ActionBar.SetDisplayShowTitleEnabled(false);
            ActionBar.SetDisplayShowCustomEnabled(true);
            ActionBar.SetCustomView(_titleText);
        }

        protected override void OnResume()
        {
            base.OnResume();
            CurrentFragmentActivity = this;
            // Services that post to the UI thread (sharing, e-mail) run on the screen shown.
            ServiceLocator.Current.GetInstance<Gemini.Shared.IMarshalService>().SetThreadMarshal(this);
        }

        /// <summary>
        /// Subclasses resolve their own services here, after calling this base, which the screens
        /// share.
        /// </summary>
        protected virtual void InjectDependenciesAndInitialiseData()
        {
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
            _turboLoginViewModel = ServiceLocator.Current.GetInstance<ILoginViewModel>();
            _logoutViewModel = ServiceLocator.Current.GetInstance<ILogoutViewModel>();

            MiteToAccountService = GetService<IAccountService>();
            ProjectRepositoryService = GetService<IProjectRepository>();
            FiberGroupRepositoryService = GetService<IFiberGroupRepository>();
            TestSetupRepositoryService = GetService<ITestSetupRepository>();
            ProjectManagerService = GetService<IProjectManager>();
        }

        public T GetService<T>() where T : class
        {
            return simpleDi.Get<T>();
        }

        /// <summary>
        /// Shows the project's name under the screen's title; no project clears it.
        /// </summary>
        public void ShowNavbarElementForProject(Project project)
        {
            ActionBar.Subtitle = project?.Name;
        }

        /// <summary>
        /// A project that is no longer stored sends the user to the project list.
        /// </summary>
        public bool ReturnToProjectsIfProjectIsInvalid(Project project)
        {
            bool isValid = project != null && ProjectRepositoryService.Get(project.Uid) != null;
            if (!isValid)
            {
                StartProjectsActivity(Resource.Animation.slide_out_right, Resource.Animation.slide_in_left, ActivityFlags.SingleTop);
            }
            return isValid;
        }

        /// <summary>
        /// A fiber group that is no longer stored sends the user to its project's fiber groups.
        /// </summary>
        public bool ReturnToFiberGroupsIfFiberGroupIsInvalid(FiberGroup fiberGroup)
        {
            bool isValid = fiberGroup != null && FiberGroupRepositoryService.Get(fiberGroup.ProjectUid, fiberGroup.Uid) != null;
            if (!isValid && fiberGroup != null)
            {
                StartFiberGroupsActivity(ProjectRepositoryService.Get(fiberGroup.ProjectUid), Resource.Animation.slide_out_right, Resource.Animation.slide_in_left, ActivityFlags.SingleTop);
            }
            return isValid;
        }

        protected void HideKeyboard()
        {
            // With nothing focused there is no window token, so nothing is hidden.
            if (CurrentFocus != null)
            {
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }

        public void StartProjectsActivity(int inAnim, int outAnim, ActivityFlags activityFlags = ActivityFlags.None)
        {
            var intent = new Intent(this, typeof(ProjectListActivity));
            intent.SetFlags(activityFlags);
            StartActivity(intent);
            OverridePendingTransition(inAnim, outAnim);
        }

        /// <summary>
        /// With createFiberGroup the fiber group list opens its create dialog at once.
        /// </summary>
        public void StartFiberGroupsActivity(Project project, int inAnim, int outAnim, ActivityFlags activityFlags = ActivityFlags.None, bool createFiberGroup = false)
        {
            var intent = new Intent(this, typeof(FiberGroupListActivity));
            intent.PutExtra(PARAM_PROJECT_ID, project?.Uid);
            intent.PutExtra(PARAM_FIBER_GROUP_CREATE, createFiberGroup);
            intent.SetFlags(activityFlags);
            StartActivity(intent);
            OverridePendingTransition(inAnim, outAnim);
        }

        /// <summary>
        /// Opens the fiber group list with the edit dialog of the given fiber group.
        /// </summary>
        public void StartFiberGroupsActivityToEdit(string projectUid, string fiberGroupUid)
        {
            var intent = new Intent(this, typeof(FiberGroupListActivity));
            intent.PutExtra(PARAM_PROJECT_ID, projectUid);
            intent.PutExtra(FiberGroupListActivity.PARAM_FIBER_GROUP_EDIT, true);
            intent.PutExtra(PARAM_FIBER_GROUP_ID, fiberGroupUid);
            StartActivity(intent);
        }

        public void StartFiberGroupResultsActivity(FiberGroup fiberGroup, int inAnim, int outAnim, ActivityFlags activityFlags = ActivityFlags.None)
        {
            StartFiberGroupResultsActivity(fiberGroup.ProjectUid, fiberGroup.Uid, inAnim, outAnim, activityFlags);
        }

        public void StartFiberGroupResultsActivity(string projectUid, string fiberGroupUid, int inAnim, int outAnim, ActivityFlags activityFlags = ActivityFlags.None)
        {
            var intent = new Intent(this, typeof(ResultsActivity));
            intent.PutExtra(PARAM_PROJECT_ID, projectUid);
            intent.PutExtra(ResultsActivity.PARAM_FIBER_GROUP_UID, fiberGroupUid);
            intent.SetFlags(activityFlags);
            StartActivity(intent);
            OverridePendingTransition(inAnim, outAnim);
        }

        /// <summary>
        /// Opens the test screen of the fiber group at the given fiber.
        /// </summary>
        public void StartFiberGroupTestActivity(FiberGroup fiberGroup, long fiber)
        {
            var intent = new Intent(this, typeof(TestActivity));
            intent.PutExtra(PARAM_PROJECT_ID, fiberGroup.ProjectUid);
            intent.PutExtra(PARAM_FIBER_GROUP_ID, fiberGroup.Uid);
            intent.PutExtra(PARAM_FIBER_ID, fiber);
            StartActivity(intent);
        }

        /// <summary>
        /// Opens the test screen of the fiber group on the tab of the given test type.
        /// </summary>
        public void StartFiberGroupTestActivityForTestType(string projectUid, string fiberGroupUid, TestType testType)
        {
            var intent = new Intent(this, typeof(TestActivity));
            intent.PutExtra(PARAM_PROJECT_ID, projectUid);
            intent.PutExtra(PARAM_FIBER_GROUP_ID, fiberGroupUid);
            intent.PutExtra(TestActivity.PARAM_TEST_TYPE, testType?.Id);
            StartActivity(intent);
        }

        /// <summary>
        /// The test methods, when given, are the set the referencing screen offers; the fiber type
        /// is preselected there.
        /// </summary>
        public void StartReferencingActivity(int engine, TestMethod method, string fiberTypeId = null, string fiberGroupUid = null, IList<TestMethod> testMethods = null)
        {
            var intent = new Intent(this, typeof(ReferencingActivity));
            intent.PutExtra(ReferencingActivity.PARAM_ENGINE, engine);
            intent.PutExtra(ReferencingActivity.PARAM_METHOD, method?.Id);
            intent.PutExtra(ReferencingActivity.PARAM_FIBER, fiberTypeId);
            intent.PutExtra(PARAM_FIBER_GROUP_ID, fiberGroupUid);
            if (testMethods != null)
            {
                intent.PutExtra(ReferencingActivity.PARAM_TEST_METHOD_SET, TestMethod.GetTestMethodSetKey(testMethods));
            }
            StartActivity(intent);
        }

        public void StartTestSetupDetailsActivity(string testSetupUid, string testTypeId)
        {
            var intent = new Intent(this, typeof(TestSetupDetailsActivity));
            intent.PutExtra(TestSetupDetailsActivity.PARAM_TEST_SETUP_ID, testSetupUid);
            intent.PutExtra(TestSetupDetailsActivity.PARAM_TEST_TYPE, testTypeId);
            StartActivity(intent);
        }
    }
}
