/*
 * Shows the test results of one fiber group in a cursor-backed list and keeps the list current
 * while the activity is in the foreground. OnCreate reads the project and fiber group ids from the
 * intent, loads both, builds the adapter and creates a content observer. OnResume re-queries the
 * cursor and registers that observer for result changes and for the project's own URI, and OnPause
 * unregisters it. On each change the observer first checks that the project and fiber group are
 * still valid, and only then swaps in a new cursor.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Adapters;
using Gemini.Content;
using Gemini.Models;
using Gemini.Repository;

namespace Gemini.Activities
{
    [Activity(Label = "Results", ParentActivity = typeof(FiberGroupListActivity), Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResultsActivity : BaseFragmentActivity
    {
        public static readonly string PARAM_FIBER_GROUP_UID = "fiberGroupUid";
        
        private IResultRepository _resultRepository;
        private ILimitRepository _limitRepository;
        private IReferenceRepository _referenceRepository;
        private ListView _listView;
        private ResultCursorAdapter _adapter;
        private TextView _noResultsMessage;
        private Project _project;
        private FiberGroup _fiberGroup;

        /// <summary>
        /// Created once in OnCreate and registered only between OnResume and OnPause, so changes
        /// are not processed while the activity is paused.
        /// </summary>
        private ResultsContentObserver _contentObserver;

        class ResultsContentObserver: ContentObserver
        {
            private readonly ResultsActivity _parent;
            /// <summary>
            /// A handler on the main looper makes OnChange arrive on the UI thread.
            /// </summary>
            public ResultsContentObserver(ResultsActivity parent) : base(new Handler(Looper.MainLooper))
            {
                _parent = parent;
            }

            public override void OnChange(bool selfChange)
            {
                _parent.RunOnUiThread(() =>
                {
                    var isProjectValid = _parent.ReturnToProjectsIfProjectIsInvalid(_parent._project);
                    // The && short-circuits: the fiber group check runs only when the project
                    // check returned true, and the cursor is refreshed only when both returned
                    // true.
                    var isFiberGroupValid = isProjectValid && _parent.ReturnToFiberGroupsIfFiberGroupIsInvalid(_parent._fiberGroup);

                    if (isProjectValid && isFiberGroupValid)
                    {
                        _parent.UpdateCursor();
                    }
                });
            }
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _resultRepository = ServiceLocator.Current.GetInstance<IResultRepository>();
            _limitRepository = ServiceLocator.Current.GetInstance<ILimitRepository>();
            _referenceRepository = ServiceLocator.Current.GetInstance<IReferenceRepository>();
            
            // Must run first: the title, the adapter and OnResume all read _fiberGroup or
            // _project.
            InitFiberGroup();
            InitUi();

            _titleText.Text = $"{_fiberGroup.Name} {Resources.GetString(Resource.String.results_title)}";

            InitListViewContent();

            ShowNavbarElementForProject(_project);
            _contentObserver = new ResultsContentObserver(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ContentResolver.UnregisterContentObserver(_contentObserver);
        }
        
        protected override void OnResume()
        {
            base.OnResume();
            // Re-queries on every resume so that changes made while paused show up, since the
            // observer was unregistered during that time.
            UpdateCursor();
            ContentResolver.RegisterContentObserver(ResultContract.ContentUri(), notifyDescendents: true, observer: _contentObserver);
            ContentResolver.RegisterContentObserver(ProjectContract.ContentUriWithProjectId(_project.Uid), notifyDescendents: true, observer: _contentObserver);
        }

        private void InitUi()
        {
            SetContentView(Resource.Layout.list_results);
            _noResultsMessage = FindViewById<TextView>(Resource.Id.text_results_list_no_results);
            _listView = FindViewById<ListView>(Resource.Id.list_results);
            _listView.FastScrollEnabled = true;
            _listView.EmptyView = _noResultsMessage;
        }

        private void InitFiberGroup()
        {
            // Both ids come from intent extras; a missing extra gives null.
            string projectUid = Intent.GetStringExtra(PARAM_PROJECT_ID);
            string fiberGroupUid = Intent.GetStringExtra(PARAM_FIBER_GROUP_UID);

            _fiberGroup = FiberGroupRepositoryService.Get(projectUid, fiberGroupUid);
            _project = ProjectRepositoryService.Get(projectUid);
        }

        private void InitListViewContent()
        {
            var cursor = CreateCursor();

            _adapter = new ResultCursorAdapter(this, cursor, _fiberGroup, _resultRepository, _limitRepository, _referenceRepository);
            _listView.Adapter = _adapter;

            _listView.ItemClick += (sender, e) =>
            {
                // Assumes every row the adapter returns is a ResultView; the cast throws
                // otherwise.
                var fiberInView = ((Views.TestResult.ResultView) e.View).Fiber;
                Console.WriteLine($"Tapped row for fiber {fiberInView}");
                StartFiberGroupTestActivity(_fiberGroup, fiberInView);
            };
        }

        private void UpdateCursor()
        {
            // SwapCursor leaves the old cursor open and hands it back; the returned cursor is
            // closed here.
            var oldCursor = _adapter.SwapCursor(CreateCursor());
            _adapter.NotifyDataSetChanged();
            oldCursor?.Close();
        }

        private ICursor CreateCursor()
        {
            // The repository's cursor must implement IDataCursorAndroid, or the cast throws
            // InvalidCastException; the adapter takes the Android cursor it wraps.
            var resultsCursor = (IDataCursorAndroid)_resultRepository.CursorForFiberGroup(_fiberGroup);
            return resultsCursor.AndroidCursor;
        }
    }
}
