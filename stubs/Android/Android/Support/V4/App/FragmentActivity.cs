// Stands in for the support library's Android.Support.V4.App.FragmentActivity and pager adapters: the activity
// tells its support fragments its lifecycle and pops their back stack on back; the pager adapters give each page
// of a ViewPager its fragment.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager _supportFragmentManager;
        private bool _activityCreated;

        public FragmentActivity()
        {
        }

        public FragmentActivity(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager
        {
            get { return _supportFragmentManager ?? (_supportFragmentManager = new FragmentManager(this)); }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Engine.Dispatch(FragmentStage.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_activityCreated)
            {
                _activityCreated = true;
                SupportFragmentManager.Engine.Dispatch(FragmentStage.ActivityCreated);
            }
            SupportFragmentManager.Engine.ExecutePending();
            SupportFragmentManager.Engine.Dispatch(FragmentStage.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.Engine.Dispatch(FragmentStage.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.Engine.Dispatch(FragmentStage.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Engine.Dispatch(FragmentStage.ActivityCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Engine.DispatchDestroy();
            base.OnDestroy();
        }

        /// <summary>Back pops the support back stack first.</summary>
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.Engine.PopBackStack())
                return;
            base.OnBackPressed();
        }

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }

        public void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }
    }

    /// <summary>A page per fragment: each page's fragment is added to the pager when the page is made and removed when it is dropped.</summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _manager;
        private readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();
        private FragmentTransaction _transaction;

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            Fragment existing;
            if (_fragments.TryGetValue(position, out existing))
                return existing;
            Fragment fragment = GetItem(position);
            _fragments[position] = fragment;
            ((IFragment)fragment).Record.Container = container;
            if (_transaction == null)
                _transaction = _manager.BeginTransaction();
            _transaction.Add(container.Id, fragment);
            return fragment;
        }

        /// <summary>
        /// This stub keeps no saved state for a dropped page. A page that is made again gets a
        /// fresh fragment from GetItem, whereas the support library restores its saved state.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (_fragments.ContainsKey(position) && _fragments[position] == fragment)
                _fragments.Remove(position);
            if (_transaction == null)
                _transaction = _manager.BeginTransaction();
            _transaction.Remove(fragment);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (_transaction == null)
                return;
            FragmentTransaction transaction = _transaction;
            _transaction = null;
            transaction.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }

    /// <summary>
    /// Here this adapter inherits the state adapter's behaviour, so a dropped page's fragment is
    /// removed rather than detached and kept as in the support library. GetItemId is not used by
    /// the shown code.
    /// </summary>
    public abstract class FragmentPagerAdapter : FragmentStatePagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        public virtual long GetItemId(int position)
        {
            return position;
        }
    }
}
