/*
 * Lists test setups in a RecyclerView driven by TestSetupListViewModel, with add and delete
 * actions. OnCreate wires the views and an adapter built from the view model's TestSetups
 * collection. OnResume attaches click handlers and bindings, registers the content observer and
 * loads the list with the current query; OnPause undoes each of those, so nothing stays subscribed
 * while paused. Deletes go through a confirmation dialog and the view model, while new setups are
 * saved through the repository when the create dialog is dismissed. Filtering reloads the list
 * through the same load command.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Adapters;
using Gemini.ExtensionMethods;
using Gemini.Fragments.DialogFragments;
using Gemini.ObservableObjects;
using Gemini.Repository;
using Gemini.Utilities;
using Gemini.ViewModels;
using Gemini.Views;

namespace Gemini.Activities
{
    [Activity(Label = "@string/menu_item_test_setups", Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TestSetupListActivity : BaseSwipeRecyclerActivity<TestSetupListViewModel, TestSetupListAdapter>
    {
        private RecyclerView _recyclerView;
        private ProgressBar _busyIndicator;
        private LinearLayoutManager _layoutManager;
        private Button _addButton;
        /// <summary>
        /// Collects the bindings made in SetListeners so that UnsetListeners can drop them all with
        /// one Clear call.
        /// </summary>
        private readonly DisposableBindings disposableBinding = new DisposableBindings();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.list_testsetups);
            _titleText.Text = Resources.GetString(Resource.String.title_test_setups);

            _recyclerView = FindViewById<RecyclerView>(Resource.Id.recycler_test_setups);
            _busyIndicator = FindViewById<ProgressBar>(Resource.Id.progress_test_setups);
            _addButton = FindViewById<Button>(Resource.Id.button_add);
            _layoutManager = new LinearLayoutManager(this);
            
            _recyclerView.SetAdapter(DataAdapter);
            _recyclerView.SetLayoutManager(_layoutManager);
        }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            TestSetupRepositoryService = this.GetService<TestSetupRepository>();
        }

        private void DeleteTestSetup(TestSetupObservableObject testSetupObject)
        {
            // A null item is ignored, so no dialog is shown.
            if (testSetupObject == null) return;

            var warning = new CancelOrConfirmDialogFragment()
            {
                Title = Resources.GetString(Resource.String.lbl_delete_question),
                Message = testSetupObject.Name,
            };
            
            // Deletion happens only on confirmation; the toast uses the name captured before the
            // deletion.
            warning.Confirmed += () =>
            {
                ViewModel.DeleteTestSetup(testSetupObject.Uid);
                
                var toast = new CustomToastView(BaseContext);
                toast.Show(Resources.GetString(Resource.String.lbl_test_setup_deleted), testSetupObject.Name);
            };
            
            warning.Show(FragmentManager, "ConfirmTestSetupDeleteDialog");
        }

        protected override void OnAddItem()
        {
            base.OnAddItem();
            ShowCreateTestSetupDialog();
        }

        protected override bool ShowAddButton()
        {
            return true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            UnsetListeners();
            ContentResolver.UnregisterContentObserver(_contentObserver);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetListeners();
            ContentResolver.RegisterContentObserver(TestSetupContract.ContentUri(), notifyDescendents: true, observer: _contentObserver);
            // Reloads with the stored query so the list reflects the current filter and any
            // changes made while paused.
            ViewModel.LoadTestSetupCommand.Execute(_query);
        }

        private void ShowCreateTestSetupDialog()
        {
            var dialog = new CreateTestSetupDialogFragment();
            dialog.Show(FragmentManager, "CreateTestSetup");
            // The handler is attached after Show but runs only when the dialog is dismissed; it
            // then saves the created setup with the second argument set to true.
            dialog.Dismissed += (object sender, Gemini.Models.TestSetup createdTestSetup) => 
            {
				TestSetupRepositoryService.Save(createdTestSetup, true);
                return true;
            };
        }

        protected override TestSetupListViewModel GetViewModel()
        {
            return new TestSetupListViewModel(ServiceLocator.Current.GetInstance<ITestSetupRepository>());
        }

        protected override TestSetupListAdapter GetAdapter()
        {
            // The adapter is built from the view model's TestSetups collection, which the binding
            // in SetListeners watches.
            return new TestSetupListAdapter(ViewModel.TestSetups);
        }

        private void SetListeners()
        {
            // Every += here is matched by a -= in UnsetListeners; calling SetListeners twice
            // without UnsetListeners in between would attach each handler twice.
            _addButton.Click += OnAddButton_Click;
            DataAdapter.ItemSelected += DataAdapter_ItemSelected;
            DataAdapter.DeleteItemClicked += DataAdapter_DeleteItemClicked;

            // One-way binding: IsBusy true shows the progress bar, and false hides it with Gone so
            // that it takes no layout space.
            this.SetBinding(() => ViewModel.IsBusy, () => _busyIndicator.Visibility, BindingMode.OneWay)
                .ConvertSourceToTarget(p => p ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(disposableBinding);
            
            
            // Calls OnTestSetupChanged whenever the TestSetups property changes, which refreshes
            // the adapter.
            this.SetBinding(() => ViewModel.TestSetups)
                .WhenSourceChanges(OnTestSetupChanged)
                .DisposeWith(disposableBinding);
        }

        private void UnsetListeners()
        {
            _addButton.Click -= OnAddButton_Click;
            DataAdapter.ItemSelected -= DataAdapter_ItemSelected;
            DataAdapter.DeleteItemClicked -= DataAdapter_DeleteItemClicked;
            disposableBinding.Clear();
        }

        private void OnTestSetupChanged()
        {
            // Adapter notifications must happen on the UI thread, so the refresh goes through
            // RunOnUiThread.
            RunOnUiThread(DataAdapter.NotifyDataSetChanged);
        }

        private void DataAdapter_DeleteItemClicked(object sender, TestSetupObservableObject e) => DeleteTestSetup(e);

        private void OnAddButton_Click(object sender, EventArgs e)
        {
            OnAddItem();
        }

        private void DataAdapter_ItemSelected(object sender, TestSetupObservableObject e)
        {
            // Opens the details screen with the selected setup's Uid and its test type id.
            StartTestSetupDetailsActivity(e.Uid, e.TestType.Id);
        }

        public override void UpdateDataSet(string filter)
        {
            // Filtering uses the same load command as OnResume, passing the filter in place of
            // _query.
            ViewModel.LoadTestSetupCommand.Execute(filter);
        }
    }
}
