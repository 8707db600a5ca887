/*
 * Hosts a tabbed pager of test types above a fiber group view, and picks the starting tab from a
 * test type id in the fragment arguments. While the fragment is resumed, it listens on the
 * messenger for test start and stop messages and keeps a running flag. That flag hides the next
 * and previous fiber group navigation during a test. SetFiberGroup shows a group and renames the
 * first tab from the group's test setups. It needs OnCreateView to have run first, because it uses
 * the views created there.
 */
using Gemini;
using Gemini.Fragments;
using Gemini.Models;
using Android.Views;
using Android.OS;
using Gemini.Models.Constants;
using System.Linq;
using Gemini.Shared.Security;
using GalaSoft.MvvmLight.Messaging;
using System;
using Android.Support.V4.View;
using Logger = LANLADOR.Foundation.Common.Logger;
using Gemini.Adapters;
using Gemini.Shared;
using Gemini.Views;

namespace Gemini.Fragments.Test
{
    public class TestActivityFragment : BaseFragment
	{

		/// <summary>
		/// Argument key holding a test type id, which GetTestType reads to pick the initial tab.
		/// </summary>
		public const string PARAM_TEST_TYPE = "PARAM_TEST_TYPE";
	    private TestTypePagerAdapter _pagerAdapter; 
		private FiberGroupView _fiberGroupView;
        private readonly IMessenger _messenger;
        private readonly ISecurityManager _securityManager;

	    private PagerSlidingTabStrip.PagerSlidingTabStrip _tabs;
	
		/// <summary>
		/// Written by the messenger handlers and read by SetFiberGroup; volatile, so each read sees
		/// the latest written value.
		/// </summary>
		private volatile bool _isTestRunning;
		/// <summary>
		/// Uid of the fiber group whose tab title was set last, so repeated calls for the same
		/// group skip the tab update.
		/// </summary>
		private string _currentFiberGroupId;

	    private volatile bool _isDisposed;

        /// <summary>
        /// Attaches the bundle, which may carry PARAM_TEST_TYPE, so OnCreateView can select the
        /// matching tab.
        /// </summary>
        public static TestActivityFragment CreateInstance(Bundle arguments)
        {
            var fragment = new TestActivityFragment {Arguments = arguments};
            return fragment;
        }

        /// <summary>
        /// Parameterless constructor, as the platform needs when it recreates a fragment; it
        /// resolves both dependencies from the service locator.
        /// </summary>
        public TestActivityFragment() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>(), CommonServiceLocator.ServiceLocator.Current.GetInstance<ISecurityManager>()) {}

        public TestActivityFragment(IMessenger messenger, ISecurityManager securityManager)
        {
            _securityManager = securityManager;
            _messenger = messenger;
        }

	    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
	    {
	        // Inflation goes through the activity rather than the supplied inflater, and
	        // the view is not attached to the container because the fragment returns it.
	        View view = LayoutInflater.From(Activity).Inflate(Resource.Layout.test_tab_layout, container, false);
            _pagerAdapter = new TestTypePagerAdapter(FragmentManager, Activity.BaseContext);

			_fiberGroupView = view.FindViewById<FiberGroupView>(Resource.Id.fiber_group);

			ViewPager viewPager = view.FindViewById<ViewPager>(Resource.Id.pager);
			_tabs = view.FindViewById<PagerSlidingTabStrip.PagerSlidingTabStrip>(Resource.Id.tabs);

			viewPager.Adapter = _pagerAdapter;
			_tabs.SetViewPager(viewPager);

			// With no test type the pager stays on its first page; otherwise the adapter maps the
			// type to a page index and the pager scrolls there with animation.
			TestType testType = GetTestType ();
			if (testType != null) {
				int position = _pagerAdapter.GetItemPosition (testType);
				viewPager.SetCurrentItem (position, true);
			}

            return view;
        }

		/// <summary>
		/// Listeners are removed on pause and added again on resume, so messages change the flag
		/// and the navigation only while the fragment is in the foreground.
		/// </summary>
		public override void OnPause()
		{
			base.OnPause();
			UnRegisterMessageListeners();
		}

		public override void OnResume()
		{
			base.OnResume();
			RegisterMessageListeners();
		}

		#region Utility Methods

        /// <summary>
        /// A missing bundle or key falls back to an empty id; callers treat a null result as no
        /// selection.
        /// </summary>
        private TestType GetTestType()
        {
            return TestType.ForId(Arguments?.GetString(PARAM_TEST_TYPE) ?? string.Empty);
        }

        /// <summary>
        /// A null group is ignored. The navigation buttons stay hidden while a test runs, so
        /// switching groups in the middle of a test is not offered.
        /// </summary>
        public void SetFiberGroup(FiberGroup fiberGroup)
		{
            if (fiberGroup == null)
            {
                return;
            }

            _fiberGroupView.Show(fiberGroup);
            SetTabTestType(fiberGroup);
            _fiberGroupView.ShowNextFiberGroupNavigation(!_isTestRunning);
            _fiberGroupView.ShowPreviousFiberGroupNavigation(!_isTestRunning);
		}

        /// <summary>
        /// Matches by Text rather than by reference; any type other than certification or OLTS
        /// shows its raw Text.
        /// </summary>
        private string MapTabName(TestType type)
        {
            if (TestType.CERTIFICATION.Text.Equals(type.Text))
            {
                return GetString(Resource.String.certification_title);
            }
            else if (TestType.OLTS.Text.Equals(type.Text))
            {
                return GetString(Resource.String.olts_title);
            }
            return type.Text;
        }

		#endregion

        #region Message Handling

	    private void HandleTestStartedMessage(TestStartedMessage message)
        {
            // The flag is set even when the view is absent, so a later SetFiberGroup still hides
            // navigation.
            _isTestRunning = true;
	        if (_fiberGroupView != null)
	        {
	            _fiberGroupView.ShowNextFiberGroupNavigation(false);
	            _fiberGroupView.ShowPreviousFiberGroupNavigation(false);
	        }
        }

	    private void HandleTestStoppedMessage(TestStoppedMessage message)
        {
            _isTestRunning = false;
	        if (_fiberGroupView != null)
	        {
	            _fiberGroupView.ShowNextFiberGroupNavigation(true);
	            _fiberGroupView.ShowPreviousFiberGroupNavigation(true);
	        }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Example: two calls with the same Uid update the tab only once. The first setup of type
        /// certification or OLTS decides the title, and when neither exists the OLTS title is used.
        /// UpdateTab(0) redraws the first tab after FirstTabText changes.
        /// </summary>
        private void SetTabTestType(FiberGroup fiberGroup)
        {
            if (fiberGroup == null  || fiberGroup.Uid.Equals(_currentFiberGroupId))
            {
                return;
            }

            _currentFiberGroupId = fiberGroup.Uid;

            var testSetup = fiberGroup.TestSetups.ToList().Find(x => x.Type == TestType.CERTIFICATION || x.Type == TestType.OLTS);
            var title = testSetup != null ? MapTabName(testSetup.Type) : GetString(Resource.String.olts_title);
            _pagerAdapter.FirstTabText = title;
            _tabs.UpdateTab(0);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Runs only once because of _isDisposed. Failures during managed cleanup are logged and
        /// swallowed, so the flag is still set and the base Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    _pagerAdapter.Dispose();
                    _fiberGroupView.Dispose();

                    _pagerAdapter = null;
                    _tabs = null;
                }
                catch (Exception ex)
                {
                    Logger.GetLogger().Log("Error while Disposing TestActivityFragment {0}", ex.Message);
                }
            }

            _isDisposed = true;
            GC.SuppressFinalize(this);
            base.Dispose(disposing);
        }

        #endregion

        #region MVVM Messenger Registration

        /// <summary>
        /// Registers this instance as the recipient, which is the same key
        /// UnRegisterMessageListeners uses to remove both handlers.
        /// </summary>
        private void RegisterMessageListeners()
        {
            _messenger.Register<TestStartedMessage>(this, HandleTestStartedMessage);
            _messenger.Register<TestStoppedMessage>(this, HandleTestStoppedMessage);
        }

        private void UnRegisterMessageListeners()
        {
            _messenger.Unregister<TestStartedMessage>(this);
            _messenger.Unregister<TestStoppedMessage>(this);
        }

        #endregion
    }
}
