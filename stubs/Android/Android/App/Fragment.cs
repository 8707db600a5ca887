// Stands in for Mono.Android's Android.App fragments (Fragment, DialogFragment, FragmentManager,
// FragmentTransaction): thin faces over the shared FragmentEngine, which runs their lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object, IFragment
    {
        private readonly FragmentRecord _record = new FragmentRecord();

        public Fragment()
        {
        }

        public Fragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        FragmentRecord IFragment.Record
        {
            get { return _record; }
        }

        public Activity Activity
        {
            get { return _record.Activity; }
        }

        public Context Context
        {
            get { return _record.Activity; }
        }

        public FragmentManager FragmentManager
        {
            get { return _record.Activity == null ? null : _record.Activity.FragmentManager; }
        }

        public Bundle Arguments { get; set; }
        public int Id
        {
            get { return _record.Id; }
        }

        public string Tag
        {
            get { return _record.Tag; }
        }

        public View View
        {
            get { return _record.View; }
        }

        public bool IsAdded
        {
            get { return _record.Added; }
        }

        public bool IsDetached
        {
            get { return _record.Detached; }
        }

        public bool IsHidden
        {
            get { return _record.Hidden; }
        }

        public bool IsRemoving
        {
            get { return _record.Removing; }
        }

        public bool IsResumed
        {
            get { return _record.Stage == FragmentStage.Resumed; }
        }

        public bool IsVisible
        {
            get { return _record.Added && !_record.Hidden && _record.View != null && _record.View.Visibility == ViewStates.Visible; }
        }

        public bool IsInLayout
        {
            get { return _record.FromLayout; }
        }

        public bool RetainInstance { get; set; }
        public virtual bool UserVisibleHint { get; set; } = true;

        public Android.Content.Res.Resources Resources
        {
            get { return _record.Activity == null ? Android.Content.Res.Resources.System : _record.Activity.Resources; }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            _record.HasOptionsMenu = hasMenu;
            if (_record.Engine != null)
                _record.Engine.InvalidateMenu();
        }

        public void SetMenuVisibility(bool menuVisible)
        {
            _record.MenuVisible = menuVisible;
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Activity.StartActivityForResult(intent, requestCode);
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        void IFragment.DoAttach(Activity activity)
        {
            OnAttach((Context)activity);
            OnAttach(activity);
        }

        void IFragment.DoCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
        View IFragment.DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return OnCreateView(inflater, container, savedInstanceState); }
        void IFragment.DoViewCreated(View view, Bundle savedInstanceState) { OnViewCreated(view, savedInstanceState); }
        void IFragment.DoActivityCreated(Bundle savedInstanceState) { OnActivityCreated(savedInstanceState); }
        void IFragment.DoStart() { OnStart(); }
        void IFragment.DoResume() { OnResume(); }
        void IFragment.DoPause() { OnPause(); }
        void IFragment.DoStop() { OnStop(); }
        void IFragment.DoDestroyView() { OnDestroyView(); }
        void IFragment.DoDestroy() { OnDestroy(); }
        void IFragment.DoDetach() { OnDetach(); }
        void IFragment.DoHiddenChanged(bool hidden) { OnHiddenChanged(hidden); }
        void IFragment.DoCreateOptionsMenu(IMenu menu, MenuInflater inflater) { OnCreateOptionsMenu(menu, inflater); }
        void IFragment.DoPrepareOptionsMenu(IMenu menu) { OnPrepareOptionsMenu(menu); }
        bool IFragment.DoOptionsItemSelected(IMenuItem item) { return OnOptionsItemSelected(item); }

        public static Fragment Instantiate(Context context, string fname)
        {
            return (Fragment)FragmentInflation.Instantiate(fname);
        }
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
        NoFrame = 2,
        NoInput = 3,
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private readonly DialogFragmentCore _core;

        public DialogFragment()
        {
            _core = new DialogFragmentCore(this, OnCreateDialog, OnDismiss, OnCancel);
            ((IFragment)this).Record.Dialog = _core;
        }

        public DialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        public Dialog Dialog
        {
            get { return _core.Dialog; }
        }

        public bool ShowsDialog
        {
            get { return _core.ShowsDialog; }
            set { _core.ShowsDialog = value; }
        }

        public bool Cancelable
        {
            get { return _core.Cancelable; }
            set
            {
                _core.Cancelable = value;
                if (_core.Dialog != null)
                    _core.Dialog.SetCancelable(value);
            }
        }

        public int Theme { get; private set; }

        public void SetStyle(DialogFragmentStyle style, int theme)
        {
            Theme = theme;
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            return transaction.Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            _core.Dismiss();
        }

        public virtual void DismissAllowingStateLoss()
        {
            _core.Dismiss();
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity, Theme);
        }

        public virtual void OnDismiss(Android.Content.IDialogInterface dialog)
        {
        }

        public virtual void OnCancel(Android.Content.IDialogInterface dialog)
        {
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity)
        {
            Engine = new FragmentEngine(activity, false);
        }

        internal FragmentEngine Engine { get; private set; }

        public event EventHandler BackStackChanged
        {
            add { Engine.BackStackChanged += value; }
            remove { Engine.BackStackChanged -= value; }
        }

        public int BackStackEntryCount
        {
            get { return Engine.BackStackCount; }
        }

        public IList<Fragment> Fragments
        {
            get { return Engine.Added.Cast<Fragment>().ToList(); }
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(Engine);
        }

        public bool ExecutePendingTransactions()
        {
            return Engine.ExecutePending();
        }

        public Fragment FindFragmentById(int id)
        {
            return (Fragment)Engine.FindById(id);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return (Fragment)Engine.FindByTag(tag);
        }

        public void PopBackStack()
        {
            new Handler(Looper.MainLooper).Post(() => Engine.PopBackStack());
        }

        public bool PopBackStackImmediate()
        {
            return Engine.PopBackStack();
        }

        public void PopBackStack(string name, int flags)
        {
            new Handler(Looper.MainLooper).Post(() => Engine.PopBackStack(name, flags != 0));
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            return Engine.PopBackStack(name, flags != 0);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentEngine _engine;
        private readonly TransactionCore _core = new TransactionCore();

        internal FragmentTransaction(FragmentEngine engine)
        {
            _engine = engine;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return Add(containerViewId, fragment, null);
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _core.Add(OpKind.Add, fragment, containerViewId, tag);
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            return Add(0, fragment, tag);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _core.Add(OpKind.Replace, fragment, containerViewId, tag);
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _core.Add(OpKind.Remove, fragment, 0, null);
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            _core.Add(OpKind.Hide, fragment, 0, null);
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            _core.Add(OpKind.Show, fragment, 0, null);
            return this;
        }

        public FragmentTransaction Detach(Fragment fragment)
        {
            _core.Add(OpKind.Detach, fragment, 0, null);
            return this;
        }

        public FragmentTransaction Attach(Fragment fragment)
        {
            _core.Add(OpKind.Attach, fragment, 0, null);
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _core.AddToBackStack = true;
            _core.Name = name;
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return this;
        }

        public FragmentTransaction SetTransition(int transit)
        {
            return this;
        }

        public bool IsEmpty
        {
            get { return _core.Ops.Count == 0; }
        }

        public int Commit()
        {
            return _core.Commit(_engine, false);
        }

        public int CommitAllowingStateLoss()
        {
            return _core.Commit(_engine, false);
        }

        public void CommitNow()
        {
            _core.Commit(_engine, true);
        }

        public void CommitNowAllowingStateLoss()
        {
            _core.Commit(_engine, true);
        }
    }
}
