/*
 * Shows the fiber groups of one project in a swipeable recycler list and sends the user's actions
 * on them to dialogs and other screens. Intent extras read in InjectDependenciesAndInitialiseData
 * supply the project id and optional create or edit flags, and OnCreate uses those flags to open
 * the create or edit dialog straight away. OnResume returns to the project list if there is no
 * project id. Otherwise it binds view-model properties, attaches the button and adapter handlers,
 * registers content observers and runs the load command. OnPause removes the observer, listeners
 * and bindings again. A new ViewModel.FiberGroups collection reaches the list through a binding
 * that hands it to the adapter on the UI thread.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;
using V7 = Android.Support.V7.Widget;

using Gemini.Adapters;
using Gemini.ExtensionMethods;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.ObservableObjects;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Utilities;
using Gemini.ViewModels;
using Gemini.Views;

namespace Gemini.Activities
{
    [Activity(Label = "Fiber Groups",
              Theme = "@style/Gemini",
              ParentActivity = typeof(ProjectListActivity),
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class FiberGroupListActivity : BaseSwipeRecyclerActivity<FiberGroupListViewModel, FiberGroupListAdapter>
    {
        string _projectId;
        V7.RecyclerView _recyclerView;
        ProgressBar _activityIndicator;
        V7.LinearLayoutManager _layoutManager;
        private bool _createFiberGroupFlag;
        private bool _editFiberGroupFlag;
        /// <summary>
        /// Intent extra key for a boolean; when it is true, OnCreate opens the edit dialog for the
        /// id stored under PARAM_FIBER_GROUP_ID.
        /// </summary>
        public static readonly string PARAM_FIBER_GROUP_EDIT = "PARAM_FIBER_GROUP_EDIT";
        private string _fiberGroupIdToEdit;
        private Button _addButton;
        /// <summary>
        /// Collects the bindings made in SetBindings; UnsetEventListeners clears it on pause, so
        /// each resume starts without the previous cycle's bindings.
        /// </summary>
        readonly DisposableBindings disposableBinding = new DisposableBindings();

        /// <summary>
        /// A null fiberGroup is not rejected here: the null-conditionals pass null project and
        /// group ids on to the test activity launcher.
        /// </summary>
        internal void ShowTestPage(FiberGroupObservableObject fiberGroup, TestType testType)
        {
            HideKeyboard();
            StartFiberGroupTestActivityForTestType(fiberGroup?.ProjectUid, fiberGroup?.Uid, testType);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_project);
            _addButton = FindViewById<Button>(Resource.Id.add_button);
            _recyclerView = FindViewById<V7.RecyclerView>(Resource.Id.recycler_view);
            _activityIndicator = FindViewById<ProgressBar>(Resource.Id.progress_spinner);
            _layoutManager = new V7.LinearLayoutManager(this);
            _recyclerView.SetAdapter(DataAdapter);
            _recyclerView.SetLayoutManager(_layoutManager);
            ViewModel.SetContext(this);

            // The flags are read from the intent in InjectDependenciesAndInitialiseData, so they
            // must be set before this point; if both are true, only the create dialog opens.
            if (_createFiberGroupFlag)
            {
                OnAddItem();
            }
            else if (_editFiberGroupFlag)
            {
                EditFiberGroup(_fiberGroupIdToEdit);
            }
        }
        /// <summary>
        /// Binding callbacks are not guaranteed to arrive on the UI thread, so the adapter update
        /// is marshalled there before it touches the list.
        /// </summary>
        void OnFiberGroupsChanged()
        {
            RunOnUiThread(() => DataAdapter.UpdateData(ViewModel.FiberGroups));
        }
        protected override void OnAddItem()
        {
            base.OnAddItem();
            ShowCreateFiberGroupDialog();
        }
        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();

            // The project id may be null or empty; OnResume treats that case by navigating back to
            // the project list.
            _projectId = Intent.GetStringExtra(PARAM_PROJECT_ID);
            _createFiberGroupFlag = Intent.GetBooleanExtra(PARAM_FIBER_GROUP_CREATE, false);
            _editFiberGroupFlag = Intent.GetBooleanExtra(PARAM_FIBER_GROUP_EDIT, false);
            _fiberGroupIdToEdit = Intent.GetStringExtra(PARAM_FIBER_GROUP_ID);
        }
        /*
         * Go to reults page of fiber group
         */
        public void ViewResults(FiberGroupObservableObject fiberGroup)
        {
            if (fiberGroup == null)
            {
                return;
            }
            // Opens the results screen with a slide-in-right, slide-out-left transition, keyed by
            // the group's project uid and its own uid.
            StartFiberGroupResultsActivity(fiberGroup.ProjectUid, fiberGroup.Uid, Gemini.Resource.Animation.slide_in_right, Gemini.Resource.Animation.slide_out_left);
        }
        /// <summary>
        /// Edit Fiber Group from id
        /// </summary>
        /// <param name="id">fiber group id</param>
        public void EditFiberGroup(string id)
        {
            // The dialog receives false as its third argument, while the create path passes true,
            // so the same fragment serves both modes.
            FiberGroup fiberGroup = ViewModel.GetFiberGroup(id);

            EditFiberGroupDialogFragment editFiberGroupDialogFragment =
               new EditFiberGroupDialogFragment(TestSetupRepositoryService, fiberGroup, false, this);
            editFiberGroupDialogFragment.Show(SupportFragmentManager, "EditFiberGroup");
            // The handler is attached after Show and runs when the dialog is dismissed; it hands
            // the group looked up above to the view model and returns true.
            editFiberGroupDialogFragment.Dismissed += (dialog, updatedFiberGroup) =>
            {
                ViewModel.EditFiberGroup(fiberGroup);
                return true;
            };
        }
        /// <summary>
        /// Delete fiber group from id
        /// </summary>
        /// <param name="id">fiber group id</param>
        public void DeleteFiberGroup(string id)
        {
            FiberGroup fiberGroup = ViewModel.GetFiberGroup(id);
            // An id with no matching fiber group shows nothing, so a stale swipe does not open an
            // empty confirmation.
            if (fiberGroup != null)
            {
                CancelOrConfirmDialogFragment confirmDelete = new CancelOrConfirmDialogFragment
                {
                    Title = Resources.GetString(Resource.String.confirm_delete_title),
                    Message = Resources.GetString(Resource.String.confirm_delete_fibergroup_message)
                };
                // Deletion and the toast happen only on confirmation; the toast uses the name from
                // the object captured before deletion.
                confirmDelete.Confirmed += () =>
                {
                    ViewModel.DeleteFiberGroup(fiberGroup);
                    CustomToastView toast = new CustomToastView(BaseContext);
                    toast.Show(Resources.GetString(Resource.String.fibergroup_deleted_toast), fiberGroup.Name);
                };
                // Unlike the edit dialogs, which use SupportFragmentManager, this confirmation
                // goes through FragmentManager.
                confirmDelete.Show(FragmentManager, "ConfirmLimitDeleteDialog");
            }
        }

        protected override int GetMenuItemForAdd()
        {
            return Resource.Menu.add_menu;
        }
        protected override bool ShowSortMenu()
        {
            return true;
        }
        protected override int GetMenuItemForSort()
        {
            return Resource.Menu.sort_menu;
        }
        protected override void OnSort()
        {
            ShowFiberGroupSortDialogPreference();
        }
        protected override void OnPause()
        {
            base.OnPause();
            // Mirrors the registrations in OnResume, so no change notifications arrive while the
            // activity is paused.
            ContentResolver.UnregisterContentObserver(_contentObserver);
            ViewModel.UnRegisterForPreferenceChanged();
            UnsetEventListeners();
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Without a project the screen has nothing to show, so it navigates to the projects
            // screen, shows a toast and skips all binding and loading.
            if (string.IsNullOrEmpty(_projectId))
            {
                StartProjectsActivity(Gemini.Resource.Animation.slide_out_right, Gemini.Resource.Animation.slide_in_left);
                Toast.MakeText(this, Resources.GetString(Resource.String.no_project_selected_message_fibergroup), ToastLength.Short).Show();
                return;
            }
            SetBindings();
            SetEventListeners();
            ViewModel.RegisterForPreferenceChanged();
            // Observes this project's URI and the whole fiber group URI; the true flag also
            // delivers changes for descendant URIs.
            ContentResolver.RegisterContentObserver(ProjectContract.ContentUriWithProjectId(_projectId), true,
                                                   _contentObserver);
            ContentResolver.RegisterContentObserver(FiberGroupContract.ContentUri(), true,
                                                  _contentObserver);
            // Loading runs after the bindings are set, so the resulting collection reaches the
            // adapter through OnFiberGroupsChanged.
            ViewModel.LoadCommand.Execute(_projectId);
        }

        void SetBindings()
        {
            this.SetBinding(() => ViewModel.FiberGroups)
                .WhenSourceChanges(OnFiberGroupsChanged)
                .DisposeWith(disposableBinding);
            // Keeps the toolbar title equal to the current project's name.
            this.SetBinding(() => ViewModel.Project, () => _titleText.Text)
                .ConvertSourceToTarget(t => t.Name)
                .DisposeWith(disposableBinding);
        }

        void ShowCreateFiberGroupDialog()
        {
            // Builds a new group tied to the current project and opens the shared dialog in create
            // mode.
            FiberGroup fiberGroup = FiberGroup.CreateFiberGroup(_projectId);

            EditFiberGroupDialogFragment editFiberGroupDialogFragment =
                new EditFiberGroupDialogFragment(TestSetupRepositoryService, fiberGroup, true, this);
            editFiberGroupDialogFragment.Show(SupportFragmentManager, "EditFiberGroup");
            editFiberGroupDialogFragment.Dismissed += (dialog, updatedFiberGroup) =>
            {
                // Rejects a name already used in the same project: it shows a toast and returns
                // false without saving; otherwise it saves with cascading enabled and returns
                // true.
                if (FiberGroupRepositoryService.FindByProjectUidAndName(updatedFiberGroup.ProjectUid, updatedFiberGroup.Name) != null)
                {
                    Toast.MakeText(this, Resources.GetString(Resource.String.fibergroup_exists), ToastLength.Short).Show();
                    return false;
                }
                ProjectManagerService.SaveAndCascadeResultChanges(updatedFiberGroup, true);
                return true;
            };

            // On cancel the list is reloaded with the default empty filter.
            editFiberGroupDialogFragment.Cancelled += (s, e) =>
                RunOnUiThread(() => UpdateDataSet());
        }

        void ShowFiberGroupSortDialogPreference()
        {
            FiberGroupSortPreferenceFragment sortPreferenceFragment = new FiberGroupSortPreferenceFragment();
            sortPreferenceFragment.Show(FragmentManager, "SortFiberGroup");
        }

        /// <summary>
        /// Each subscription here is paired with an unsubscription in UnsetEventListeners; keeping
        /// them symmetrical stops handlers from stacking up over repeated resume cycles.
        /// </summary>
        void SetEventListeners()
        {
            _addButton.Click += OnAddButton_Clicked;
            DataAdapter.RunTest += DataAdapter_RunTest;
            DataAdapter.EditItemClicked += Swipe_EditItemClicked;
            DataAdapter.DeleteItemClicked += Swipe_DeleteItemClicked;
            DataAdapter.TestResultsClicked += DataAdapter_TestResultsClicked;
        }

        private void DataAdapter_TestResultsClicked(object sender, FiberGroupObservableObject e)
        {
            ViewResults(e);
        }

        private void Swipe_DeleteItemClicked(object sender, FiberGroupObservableObject e)
        {
            DeleteFiberGroup(e?.Uid);
        }

        private void Swipe_EditItemClicked(object sender, FiberGroupObservableObject e)
        {
            EditFiberGroup(e?.Uid);
        }

        void UnsetEventListeners()
        {
            _addButton.Click -= OnAddButton_Clicked;
            DataAdapter.RunTest -= DataAdapter_RunTest;
            DataAdapter.DeleteItemClicked -= Swipe_DeleteItemClicked;
            DataAdapter.EditItemClicked -= Swipe_EditItemClicked;
            DataAdapter.TestResultsClicked -= DataAdapter_TestResultsClicked;
            disposableBinding.Clear();
        }

        private void DataAdapter_RunTest(object sender, RunTestEventArgs e)
        {
            ShowTestPage(e.FiberGroup, e.TestType);
        }

        private void OnAddButton_Clicked(object sender, EventArgs e)
        {
            OnAddItem();
        }

        protected override FiberGroupListAdapter GetAdapter()
        {
            // The adapter starts with the view model's collection at creation time; later
            // collections are pushed through UpdateData.
            return new FiberGroupListAdapter(ViewModel.FiberGroups);
        }
        /// <returns>The view model.</returns>
        protected override FiberGroupListViewModel GetViewModel()
        {
            return new FiberGroupListViewModel(ResolveServicel<ISharedPreferenceService>(),
                                               ResolveServicel<IFiberGroupRepository>(),
                                               ResolveServicel<IProjectRepository>(),
                                               ResolveServicel<IResultRepository>(),
                                               ResolveServicel<IReferenceRepository>(),
                                               ResolveServicel<IProjectManager>());
        }
        /// <summary>
        ///  Implement to handle user selection.
        /// </summary>
        /// <param name="filter">The filter option for data set.</param>
        public override void UpdateDataSet(string filter = "")
        {
            // Passes the filter, empty by default, to the view model's load command; the results
            // come back through the FiberGroups binding.
            ViewModel.LoadFiberGroupsCommand.Execute(filter);
        }
        /// <summary>
        /// This method used a utility to check if displayed fibergroup's project exists and return true. If it is not found, an error toast is shown and false is returned.
        /// Any further implementation of the activity class should not happen when false is returned.
        /// </summary>
        /// <returns> true if the project exists, false if not.</returns>
        public bool CheckProjectAndReturnIfProjectIsInvalid()
        {
            // Returns true when the displayed project can still be found by its uid. Otherwise it
            // shows a toast that joins the not-found text, the project name and a detail string,
            // then opens the projects screen with ActivityFlags.SingleTop.
            Project project = ViewModel.Project;
            bool isProjectValid = ViewModel.GetProject(project.Uid) != null;
            if (!isProjectValid)
            {
                string noResultsFoundString = Resources.GetString(Resource.String.fibergroup_not_found);
                Toast.MakeText(this, noResultsFoundString + project.Name + Resources.GetString(Resource.String.no_results_found_detail), ToastLength.Short).Show();

                StartProjectsActivity(2130771992, Android.Resource.Animation.SlideOutRight, ActivityFlags.SingleTop);
            }
            return isProjectValid;
        }
    }
}
