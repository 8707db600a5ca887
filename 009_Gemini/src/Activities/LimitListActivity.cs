/*
 * Lists limits in a swipeable recycler list with a busy spinner and lets the user open a limit's
 * details, delete it or start adding one. OnCreate only builds the views. OnResume attaches the
 * add-button and adapter handlers, binds the view model's busy state and limit collection, runs
 * the load command with the current query and registers a content observer on the limit URI.
 * OnPause removes the handlers, bindings and observer again, so each resume starts from a clean
 * set of subscriptions.
 */
using System;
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
using Gemini.ObservableObjects;
using Gemini.Repository;
using Gemini.Utilities;
using Gemini.ViewModels;
using Gemini.Views;


namespace Gemini.Activities
{
    [Activity(Label = "Limits", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LimitListActivity : BaseSwipeRecyclerActivity<LimitListViewModel, LimitListAdapter>
    {
        /// <summary>
        /// Holds the IsBusy and Limits bindings made in SetListeners; UnsetListeners clears it on
        /// pause.
        /// </summary>
        readonly DisposableBindings disposableBinding = new DisposableBindings();
        V7.RecyclerView _recyclerView;
        ProgressBar _busyIndicator;
        V7.LinearLayoutManager _layoutManager;
        Button _addButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_limit);
            _titleText.Text = Resources.GetString(Resource.String.limits);
            _recyclerView = FindViewById<V7.RecyclerView>(Resource.Id.recycler_view);
            _busyIndicator = FindViewById<ProgressBar>(Resource.Id.progress_spinner);

            _recyclerView.SetAdapter(DataAdapter);
            _layoutManager = new V7.LinearLayoutManager(this);
            _recyclerView.SetLayoutManager(_layoutManager);
            _addButton = FindViewById<Button>(Resource.Id.add_button);
        }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
        }

        /// <summary>
        /// A null limit does nothing; otherwise the limit is deleted by id only after confirmation,
        /// and the toast names the limit that was removed.
        /// </summary>
        void DeleteLimit(LimitObservableObject limit)
        {
            if (limit == null) return;

            CancelOrConfirmDialogFragment confirmDelete = new CancelOrConfirmDialogFragment
            {
                Title = Resources.GetString(Resource.String.confirm_delete)
            };
            confirmDelete.Confirmed += () =>
            {
                ViewModel.DeleteLimit(limit.Id);
                CustomToastView toast = new CustomToastView(BaseContext);
                toast.Show(Resources.GetString(Resource.String.limit_deleted_toast), limit.Name);
            };
            confirmDelete.Show(FragmentManager, "ConfirmLimitDeleteDialog");

        }

        protected override void OnAddItem()
        {
            base.OnAddItem();
            StartActivity(typeof(CreateLimitDialogFragment));
        }

        /// <summary>
        /// Returning true asks the base activity to offer the add action.
        /// </summary>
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
            // Loads with the current _query, so a filter already in effect is kept when the screen
            // returns to the foreground.
            ViewModel.LoadLimitsCommand.Execute(_query);
            ContentResolver.RegisterContentObserver(LimitContract.ContentUri(), true, _contentObserver);
        }

        protected override LimitListAdapter GetAdapter()
        {
            return new LimitListAdapter(ViewModel.Limits);
        }
        void SetListeners()
        {
            _addButton.Click += OnAddButton_Click;
            DataAdapter.ItemSelected += DataAdapter_ItemSelected;
            DataAdapter.DeleteItemClicked += DataAdapter_DeleteItemClicked;

            // Maps IsBusy to the spinner: true makes it Visible, false makes it Gone, so the
            // spinner takes no space while idle.
            this.SetBinding(() => ViewModel.IsBusy, () => _busyIndicator.Visibility)
                .ConvertSourceToTarget(p => p ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(disposableBinding);
            this.SetBinding(() => ViewModel.Limits)
                .WhenSourceChanges(OnLimitsChanged)
                .DisposeWith(disposableBinding);
        }

        void UnsetListeners()
        {
            _addButton.Click -= OnAddButton_Click;
            DataAdapter.ItemSelected -= DataAdapter_ItemSelected;
            DataAdapter.DeleteItemClicked -= DataAdapter_DeleteItemClicked;
            disposableBinding.Clear();
        }

        /// <summary>
        /// Unlike the fiber group list, this redraws the adapter without handing it a new
        /// collection; the call is marshalled to the UI thread.
        /// </summary>
        void OnLimitsChanged()
        {
            RunOnUiThread(DataAdapter.NotifyDataSetChanged);
        }

        private void DataAdapter_DeleteItemClicked(object sender, LimitObservableObject e)
        {
            DeleteLimit(e);
        }

        void OnAddButton_Click(object sender, EventArgs e)
        {
            OnAddItem();
        }

        private void DataAdapter_ItemSelected(object sender, LimitObservableObject limit)
        {
            ShowLimitDetailsActivity(limit);
        }

        /// <summary>
        /// Passes the limit's id and loss threshold type as extras and opens the details screen
        /// with a slide-in-left, slide-out-right transition.
        /// </summary>
        void ShowLimitDetailsActivity(LimitObservableObject limit)
        {
            Intent intent = new Intent(this, typeof(LimitDetailsActivity));
            intent.PutExtra(Models.Limit.PARAM_ID, limit.Id);
            intent.PutExtra(Models.Limit.TYPE, limit.LossThresholdType);
            intent.SetFlags(ActivityFlags.None);
            StartActivity(intent);
            OverridePendingTransition(Gemini.Resource.Animation.slide_in_left, Gemini.Resource.Animation.slide_out_right);
        }
        /// <summary>
        ///  Implement to handle user selection.
        /// </summary>
        /// <param name="filter">The filter option for data set.</param>
        public override void UpdateDataSet(string filter)
        {
            ViewModel.LoadLimitsCommand.Execute(filter);
        }
    }
}
