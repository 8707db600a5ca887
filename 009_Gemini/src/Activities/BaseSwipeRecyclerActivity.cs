/*
 * Provides a base list activity that resolves its view model through the service locator, builds
 * the subclass's adapter and sets up an options menu with a search view plus optional add and sort
 * entries. Search text is debounced by 350 ms and then passed to the subclass's UpdateDataSet on
 * the UI thread. The content observer created in OnCreate calls the same UpdateDataSet with no
 * filter when it is notified. Subclasses supply GetAdapter and UpdateDataSet and may override the
 * menu hooks.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Content;
using Gemini.Framework.Helpers;
using Gemini.ViewModels;
using Gemini.Views;

namespace Gemini.Activities
{
    public abstract class BaseSwipeRecyclerActivity<TViewModel, TAdapter> : BaseFragmentActivity, IRecycleAdapterListener
        where TViewModel : BaseViewModel
        where TAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Last query applied from the search box. It starts empty, so an empty search text is
        /// ignored as unchanged.
        /// </summary>
        protected string _query = string.Empty;

        /// <summary>
        /// Built in OnCreate with this activity as its listener, so any change it receives reruns
        /// UpdateDataSet with a null filter.
        /// </summary>
        protected Android.Database.ContentObserver _contentObserver;

        #region constructor

        public TViewModel ViewModel { get; protected set; }

        protected TAdapter DataAdapter;

        #endregion

        #region overrides

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // The view model is resolved before base.OnCreate, so it is already set for anything
            // the base class runs during creation. The adapter and observer are created after it.
            ViewModel = GetViewModel();

            base.OnCreate(savedInstanceState);

            DataAdapter = GetAdapter();
            _contentObserver = CreateContentObserver();
        }

        #endregion

        #region private methods

        protected abstract TAdapter GetAdapter();

        /// <summary>
        /// Gets the TViewModel instance referenced by the associated Activity.
        /// </summary>
        protected virtual TViewModel GetViewModel()
        {
            return ServiceLocator.Current.GetInstance<TViewModel>();
        }

        /// <summary>
        /// Hooks read in OnCreateOptionsMenu: the add menu is shown unless a subclass returns
        /// false, and the sort menu is hidden unless a subclass returns true.
        /// </summary>
        protected virtual bool ShowAddButton() => true;
        protected virtual bool ShowSortMenu() => false;

        protected virtual int GetMenuItemForAdd() => Resource.Menu.NewUnitMenu;
        protected virtual int GetMenuItemForSort() => Resource.Menu.SortMenu;

        ContentObserver CreateContentObserver() => new CustomContentObserver(this);

        /// <summary>
        /// Inflates the common menu first, then the optional add and sort menus. One of these menus
        /// must define ProjectSearchButton with a SearchView as its action view, because the item
        /// and the cast below are used without checks. Returning true displays the menu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.rvSwipeActivity, menu);
            if (ShowAddButton())
            {
                MenuInflater.Inflate(GetMenuItemForAdd(), menu);
            }
            if (ShowSortMenu())
            {
                MenuInflater.Inflate(GetMenuItemForSort(), menu);
            }
            var item = menu.FindItem(Resource.Id.ProjectSearchButton);
            var searchView = (Android.Widget.SearchView)item.ActionView;

            searchView.QueryTextChange += (object sender, Android.Widget.SearchView.QueryTextChangeEventArgs e) =>
            {
                // A text equal to the last applied query is ignored.
                if (e.NewText == _query) return;

                // Each differing change waits 350 ms on a background task and then applies its own
                // text on the UI thread. Earlier pending waits are not cancelled, so typing "a"
                // then "ab" within 350 ms applies "a" and then "ab".
                Task.Delay(350).ContinueWith(task =>
                {
                    RunOnUiThread(() =>
                    {
                        _query = e.NewText;
                        UpdateDataSet(_query);
                    });
                });
            };

            searchView.QueryTextSubmit += (object sender, Android.Widget.SearchView.QueryTextSubmitEventArgs e) =>
            {
                HideKeyboard();
            };

            // Losing focus collapses the search action view and clears whichever view currently
            // holds focus.
            searchView.QueryTextFocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {
                if (!e.HasFocus)
                {
                    item.CollapseActionView();
                    if (CurrentFocus != null)
                    {
                        CurrentFocus.ClearFocus();
                    }
                }
            };

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the fixed ids NewUnitMenu and SortMenu are matched, so a menu supplied through
            // GetMenuItemForAdd or GetMenuItemForSort must keep those item ids to reach OnAddItem
            // or OnSort.
            switch (item.ItemId)
            {
                case Resource.Id.NewUnitMenu:
                    OnAddItem();
                    return true;

                case Resource.Id.SortMenu:
                    OnSort();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected virtual void OnSort() { }

        protected virtual void OnAddItem()
        {
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Resolves any type from the same service locator that GetViewModel uses.
        /// </summary>
        protected T ResolveServicel<T>()
        {
            return ServiceLocator.Current.GetInstance<T>();
        }

        #endregion

        /// <summary>
        /// Abstraction of the Update method.
        /// </summary>
        public abstract void UpdateDataSet(string filter);
    }
}
