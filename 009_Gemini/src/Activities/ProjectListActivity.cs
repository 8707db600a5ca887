/*
 * Runs the project list screen on top of the base swipe recycler activity. OnCreate attaches the
 * base class's DataAdapter, which GetAdapter builds over ViewModel.Projects, to a vertical
 * recycler view. Every resume subscribes to the add button and adapter events, binds the busy
 * spinner and the project collection, reloads projects with the current query and registers the
 * content observer; every pause undoes all of that. Create, rename and delete go through dialogs
 * that call ProjectManagerService; these handlers do not refresh the list themselves, so the
 * stored change reaches it through the reload path.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;
using V7 = Android.Support.V7.Widget;

using Gemini.Adapters;
using Gemini.ExtensionMethods;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using Gemini.ObservableObjects;
using Gemini.Repository;
using Gemini.Utilities;
using Gemini.ViewModels;
using Gemini.Views;

namespace Gemini.Activities
{
    /// <summary>
    /// Lists the projects: a tap opens the project's fibre groups, the swipe actions rename or
    /// delete it, and the add button creates one. The list reloads whenever stored projects
    /// change.
    /// </summary>
    [Activity(Label = "Projects", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ProjectListActivity : BaseSwipeRecyclerActivity<ProjectListViewModel, ProjectListAdapter>
    {
        /// <summary>
        /// Collects both SetBinding results so UnsetListeners can release them in one call.
        /// </summary>
        readonly DisposableBindings disposableBinding = new DisposableBindings();
        V7.RecyclerView _recyclerView;
        ProgressBar _busyIndicator;
        V7.LinearLayoutManager _layoutManager;
        Button _addButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_project);
            _titleText.Text = Resources.GetString(Resource.String.nav_drawer_projects);
            _recyclerView = FindViewById<V7.RecyclerView>(Resource.Id.recycler_view);
            _busyIndicator = FindViewById<ProgressBar>(Resource.Id.progress_spinner);
            _addButton = FindViewById<Button>(Resource.Id.add_button);

            _layoutManager = new V7.LinearLayoutManager(this);
            // DataAdapter wraps ViewModel.Projects, so reloading that collection and notifying the
            // adapter is enough to redraw the rows.
            _recyclerView.SetAdapter(DataAdapter);
            _recyclerView.SetLayoutManager(_layoutManager);
        }

        protected override void OnAddItem()
        {
            base.OnAddItem();
            var dialog = new CreateOrEditProjectDialogFragment();
            // Dismissed hands over the name the user entered, which is saved as a new project.
            dialog.Dismissed += (sender, name) =>
            {
                ProjectManagerService.CreateAndSaveProject(name);
                return true;
            };
            dialog.Show(SupportFragmentManager, "CreateProject");
        }

        void EditProject(ProjectObservableObject projectObject)
        {
            // Looks up the stored project by the row's Uid; a null row or an unknown Uid returns
            // here without showing a dialog.
            Project project = ViewModel.FilterProjectById(projectObject?.Uid);
            if (project == null) return;

            var dialog = new CreateOrEditProjectDialogFragment(project);
            dialog.Dismissed += (sender, name) =>
            {
                // The name is set on the looked-up project and then persisted; the row object
                // itself is not edited here.
                project.Name = name;
                ProjectManagerService.UpdateProject(project);
                return true;
            };
            dialog.Show(SupportFragmentManager, "EditProject");
        }

        /// <summary>
        /// The project and its data are deleted only after the user confirms.
        /// </summary>
        void DeleteProject(ProjectObservableObject projectObject)
        {
            Project project = ViewModel.FilterProjectById(projectObject?.Uid);
            if (project == null) return;

            CancelOrConfirmDialogFragment confirmDelete = new CancelOrConfirmDialogFragment
            {
                Title = Resources.GetString(Resource.String.confirm_delete),
                Message = project.Name
            };
            confirmDelete.Confirmed += () =>
            {
                ProjectManagerService.DeleteProject(project);
            };
            confirmDelete.Show(FragmentManager, "ConfirmProjectDeleteDialog");
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Handlers and bindings are removed on every pause so that the next resume's
            // SetListeners does not subscribe them twice.
            UnsetListeners();
            ContentResolver.UnregisterContentObserver(_contentObserver);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetListeners();
            // _query comes from the base class; reloading on each resume picks up changes made
            // while paused, when the observer was unregistered.
            ViewModel.LoadProjectsCommand.Execute(_query);
            // The true argument asks for notifications on descendant URIs as well, so a change to
            // any single project also triggers the observer.
            ContentResolver.RegisterContentObserver(ProjectContract.ContentUri(), true, _contentObserver);
        }

        protected override ProjectListAdapter GetAdapter()
        {
            // Called by the base class; the adapter keeps a reference to the view model's Projects
            // collection.
            return new ProjectListAdapter(ViewModel.Projects);
        }

        void SetListeners()
        {
            _addButton.Click += OnAddButton_Click;
            DataAdapter.ItemSelected += DataAdapter_ItemSelected;
            DataAdapter.EditItemClicked += DataAdapter_EditItemClicked;
            DataAdapter.DeleteItemClicked += DataAdapter_DeleteItemClicked;

            // Maps IsBusy true to Visible and false to Gone, so the spinner takes no space while
            // idle.
            this.SetBinding(() => ViewModel.IsBusy, () => _busyIndicator.Visibility)
                .ConvertSourceToTarget(p => p ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(disposableBinding);
            // Fires whenever the view model raises a change for Projects; the handler only asks
            // the adapter to redraw.
            this.SetBinding(() => ViewModel.Projects)
                .WhenSourceChanges(OnProjectsChanged)
                .DisposeWith(disposableBinding);
        }

        void UnsetListeners()
        {
            _addButton.Click -= OnAddButton_Click;
            DataAdapter.ItemSelected -= DataAdapter_ItemSelected;
            DataAdapter.EditItemClicked -= DataAdapter_EditItemClicked;
            DataAdapter.DeleteItemClicked -= DataAdapter_DeleteItemClicked;
            // Releases both bindings added in SetListeners.
            disposableBinding.Clear();
        }

        void OnProjectsChanged()
        {
            // Project loads can finish off the UI thread, so the redraw is posted to it.
            RunOnUiThread(DataAdapter.NotifyDataSetChanged);
        }

        void OnAddButton_Click(object sender, EventArgs e)
        {
            OnAddItem();
        }

        private void DataAdapter_ItemSelected(object sender, ProjectObservableObject project)
        {
            // Opens the project's fibre groups with a slide-in-from-right, slide-out-left
            // transition.
            StartFiberGroupsActivity(ViewModel.FilterProjectById(project.Uid), Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
        }

        private void DataAdapter_EditItemClicked(object sender, ProjectObservableObject project)
        {
            EditProject(project);
        }

        private void DataAdapter_DeleteItemClicked(object sender, ProjectObservableObject project)
        {
            DeleteProject(project);
        }

        /// <summary>
        ///  Implement to handle user selection.
        /// </summary>
        /// <param name="filter">The filter option for data set.</param>
        public override void UpdateDataSet(string filter)
        {
            // Runs the same load command that OnResume runs with _query, here with the chosen
            // filter.
            ViewModel.LoadProjectsCommand.Execute(filter);
        }
    }
}
