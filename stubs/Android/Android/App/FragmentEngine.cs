// Stands in for the fragment machinery shared by Mono.Android's Android.App and Android.Support.V4.App fragments:
// each activity's fragment manager keeps its added fragments, runs transactions (on the main looper, or now),
// moves fragments through their lifecycle as far as the activity is, keeps the back stack, and shows dialog
// fragments' dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace Android.App
{
    internal enum FragmentStage
    {
        None = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4,
    }

    /// <summary>What the engine asks of a fragment of either family.</summary>
    internal interface IFragment
    {
        FragmentRecord Record { get; }
        void DoAttach(Activity activity);
        void DoCreate(Bundle savedInstanceState);
        View DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState);
        void DoViewCreated(View view, Bundle savedInstanceState);
        void DoActivityCreated(Bundle savedInstanceState);
        void DoStart();
        void DoResume();
        void DoPause();
        void DoStop();
        void DoDestroyView();
        void DoDestroy();
        void DoDetach();
        void DoHiddenChanged(bool hidden);
        void DoCreateOptionsMenu(IMenu menu, MenuInflater inflater);
        void DoPrepareOptionsMenu(IMenu menu);
        bool DoOptionsItemSelected(IMenuItem item);
    }

    /// <summary>A fragment's state in its manager.</summary>
    internal sealed class FragmentRecord
    {
        public Activity Activity;
        public FragmentEngine Engine;
        public FragmentStage Stage;
        public int Id;
        public int ContainerId;
        public string Tag;
        public bool Added;
        public bool Removing;
        public bool Hidden;
        public bool Detached;
        public bool FromLayout;
        public bool HasOptionsMenu;
        public bool MenuVisible = true;
        public View View;
        public ViewGroup Container;
        public DialogFragmentCore Dialog;
    }

    internal enum OpKind
    {
        Add,
        Replace,
        Remove,
        Hide,
        Show,
        Detach,
        Attach,
    }

    internal sealed class FragmentOp
    {
        public OpKind Kind;
        public IFragment Fragment;
        public int ContainerId;
        public string Tag;
        public List<IFragment> Replaced = new List<IFragment>();
    }

    /// <summary>The operations of one transaction.</summary>
    internal sealed class TransactionCore
    {
        private static int s_nextId;

        public readonly List<FragmentOp> Ops = new List<FragmentOp>();
        public bool AddToBackStack;
        public string Name;
        public bool Committed;
        public int Index = -1;

        public void Add(OpKind kind, IFragment fragment, int containerId, string tag)
        {
            Ops.Add(new FragmentOp { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
        }

        public int Commit(FragmentEngine engine, bool now)
        {
            if (Committed)
                throw new Java.Lang.IllegalStateException("commit already called");
            Committed = true;
            // The id comes from a static counter that every manager shares and that never reuses a
            // value, whereas Android hands out back stack indices per manager and reuses freed
            // ones; without AddToBackStack the result is -1.
            Index = AddToBackStack ? ++s_nextId : -1;
            if (now)
                engine.Execute(this);
            else
                engine.Enqueue(this);
            return Index;
        }
    }

    internal sealed class FragmentEngine
    {
        private readonly List<IFragment> _added = new List<IFragment>();
        private readonly List<TransactionCore> _backStack = new List<TransactionCore>();
        private readonly List<TransactionCore> _pending = new List<TransactionCore>();
        private bool _posted;

        /// <summary>A manager starts at its activity's stage and follows it (a FragmentActivity dispatches to its support manager, Activity's steps to the framework one).</summary>
        public FragmentEngine(Activity activity, FragmentStage stage)
        {
            Activity = activity;
            HostStage = stage;
            activity.FragmentEngines.Add(this);
        }

        public Activity Activity { get; private set; }

        public FragmentStage HostStage { get; private set; }

        public event EventHandler BackStackChanged;

        public IList<IFragment> Added
        {
            get { return _added.ToList(); }
        }

        public int BackStackCount
        {
            get { return _backStack.Count; }
        }

        public TransactionCore BackStackAt(int index)
        {
            return _backStack[index];
        }

        public void Enqueue(TransactionCore transaction)
        {
            _pending.Add(transaction);
            if (_posted)
                return;
            _posted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                _posted = false;
                ExecutePending();
            });
        }

        public bool ExecutePending()
        {
            bool any = false;
            while (_pending.Count > 0)
            {
                TransactionCore next = _pending[0];
                _pending.RemoveAt(0);
                Execute(next);
                any = true;
            }
            return any;
        }

        public void Execute(TransactionCore transaction)
        {
            foreach (FragmentOp op in transaction.Ops)
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Replace:
                        op.Replaced.Clear();
                        foreach (IFragment old in _added.Where(f => f.Record.ContainerId == op.ContainerId && op.ContainerId != 0).ToList())
                        {
                            op.Replaced.Add(old);
                            RemoveFragment(old);
                        }
                        AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case OpKind.Remove:
                        RemoveFragment(op.Fragment);
                        break;
                    case OpKind.Hide:
                        SetHidden(op.Fragment, true);
                        break;
                    case OpKind.Show:
                        SetHidden(op.Fragment, false);
                        break;
                    case OpKind.Detach:
                        op.Fragment.Record.Detached = true;
                        MoveTo(op.Fragment, FragmentStage.Created);
                        break;
                    case OpKind.Attach:
                        op.Fragment.Record.Detached = false;
                        MoveTo(op.Fragment, HostStage);
                        break;
                }
            }
            if (transaction.AddToBackStack)
            {
                _backStack.Add(transaction);
                RaiseBackStackChanged();
            }
            InvalidateMenu();
        }

        /// <summary>Undoes the top back stack transaction; false when the back stack is empty.</summary>
        public bool PopBackStack()
        {
            ExecutePending();
            if (_backStack.Count == 0)
                return false;
            TransactionCore top = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (FragmentOp op in Enumerable.Reverse(top.Ops))
            {
                switch (op.Kind)
                {
                    case OpKind.Add:
                        RemoveFragment(op.Fragment);
                        break;
                    case OpKind.Replace:
                        RemoveFragment(op.Fragment);
                        foreach (IFragment old in op.Replaced)
                            AddFragment(old, op.ContainerId, old.Record.Tag);
                        break;
                    case OpKind.Remove:
                        AddFragment(op.Fragment, op.ContainerId != 0 ? op.ContainerId : op.Fragment.Record.ContainerId, op.Fragment.Record.Tag);
                        break;
                    case OpKind.Hide:
                        SetHidden(op.Fragment, false);
                        break;
                    case OpKind.Show:
                        SetHidden(op.Fragment, true);
                        break;
                    case OpKind.Detach:
                        op.Fragment.Record.Detached = false;
                        MoveTo(op.Fragment, HostStage);
                        break;
                    case OpKind.Attach:
                        op.Fragment.Record.Detached = true;
                        MoveTo(op.Fragment, FragmentStage.Created);
                        break;
                }
            }
            RaiseBackStackChanged();
            InvalidateMenu();
            return true;
        }

        public bool PopBackStack(string name, bool inclusive)
        {
            // With a null name and no inclusive flag, keep equals the count, so nothing is popped
            // and false comes back, whereas Android pops the top entry; with a null name and
            // inclusive, only the top entry goes, whereas Android empties the whole back stack.
            int index = name == null ? _backStack.Count - 1 : _backStack.FindLastIndex(t => t.Name == name);
            if (index < 0)
                return false;
            int keep = inclusive ? index : index + 1;
            bool popped = false;
            while (_backStack.Count > keep)
                popped |= PopBackStack();
            return popped;
        }

        /// <summary>The activity moved to stage: every added fragment follows.</summary>
        public void Dispatch(FragmentStage stage)
        {
            HostStage = stage;
            foreach (IFragment fragment in _added.ToList())
                MoveTo(fragment, stage);
        }

        /// <summary>The activity is being destroyed: every fragment is destroyed and detached.</summary>
        public void DispatchDestroy()
        {
            HostStage = FragmentStage.None;
            foreach (IFragment fragment in _added.ToList())
                MoveTo(fragment, FragmentStage.None);
        }

        public IFragment FindById(int id)
        {
            ExecutePendingIfIdle();
            return _added.LastOrDefault(f => f.Record.Id == id || f.Record.ContainerId == id);
        }

        public IFragment FindByTag(string tag)
        {
            ExecutePendingIfIdle();
            return _added.LastOrDefault(f => f.Record.Tag == tag);
        }

        /// <summary>A fragment from a layout's &lt;fragment&gt; tag: added at once into its frame.</summary>
        public void AddFromLayout(IFragment fragment, ViewGroup frame, int id, string tag)
        {
            fragment.Record.FromLayout = true;
            fragment.Record.Id = id;
            fragment.Record.Container = frame;
            AddFragment(fragment, 0, tag);
            if (fragment.Record.Stage < FragmentStage.Created)
                MoveTo(fragment, FragmentStage.Created);
        }

        public void CreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (IFragment fragment in _added.Where(ShowsMenu).ToList())
                fragment.DoCreateOptionsMenu(menu, inflater);
        }

        public void PrepareOptionsMenu(IMenu menu)
        {
            foreach (IFragment fragment in _added.Where(ShowsMenu).ToList())
                fragment.DoPrepareOptionsMenu(menu);
        }

        public bool OptionsItemSelected(IMenuItem item)
        {
            foreach (IFragment fragment in _added.Where(ShowsMenu).ToList())
            {
                if (fragment.DoOptionsItemSelected(item))
                    return true;
            }
            return false;
        }

        public void InvalidateMenu()
        {
            if (_added.Any(f => f.Record.HasOptionsMenu) || true)
                Activity.InvalidateOptionsMenu();
        }

        private static bool ShowsMenu(IFragment fragment)
        {
            FragmentRecord r = fragment.Record;
            return r.HasOptionsMenu && r.MenuVisible && !r.Hidden && !r.Detached && r.Stage >= FragmentStage.Created;
        }

        private void ExecutePendingIfIdle()
        {
        }

        private void AddFragment(IFragment fragment, int containerId, string tag)
        {
            FragmentRecord r = fragment.Record;
            // Adding a fragment that is already added to this manager is silently ignored here,
            // whereas Android throws IllegalStateException.
            if (r.Added && r.Engine == this)
                return;
            r.Engine = this;
            r.Activity = Activity;
            r.Added = true;
            r.Removing = false;
            if (containerId != 0)
            {
                r.ContainerId = containerId;
                if (r.Id == 0)
                    r.Id = containerId;
            }
            if (tag != null)
                r.Tag = tag;
            _added.Add(fragment);
            MoveTo(fragment, HostStage);
        }

        private void RemoveFragment(IFragment fragment)
        {
            FragmentRecord r = fragment.Record;
            if (!_added.Contains(fragment))
                return;
            r.Removing = true;
            _added.Remove(fragment);
            MoveTo(fragment, FragmentStage.None);
            r.Added = false;
        }

        private void SetHidden(IFragment fragment, bool hidden)
        {
            FragmentRecord r = fragment.Record;
            if (r.Hidden == hidden)
                return;
            r.Hidden = hidden;
            if (r.View != null)
                r.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.DoHiddenChanged(hidden);
        }

        /// <summary>Moves a fragment up or down its lifecycle one step at a time to target (a detached fragment stops at Created).</summary>
        public void MoveTo(IFragment fragment, FragmentStage target)
        {
            FragmentRecord r = fragment.Record;
            if (r.Detached && target > FragmentStage.Created)
                target = FragmentStage.Created;
            while (r.Stage < target)
            {
                switch (r.Stage)
                {
                    case FragmentStage.None:
                        fragment.DoAttach(Activity);
                        // Every lifecycle call in this stub passes a null savedInstanceState, so a
                        // fragment never receives restored state, unlike Android when an activity
                        // is recreated.
                        fragment.DoCreate(null);
                        r.Stage = FragmentStage.Created;
                        if (r.FromLayout)
                            CreateView(fragment);
                        break;
                    case FragmentStage.Created:
                        // a dialog fragment's dialog is made before its view (so OnCreateView sees Dialog), as on Android
                        if (r.Dialog != null)
                            r.Dialog.Create();
                        if (!r.FromLayout)
                            CreateView(fragment);
                        fragment.DoActivityCreated(null);
                        if (r.Dialog != null)
                            r.Dialog.SetView();
                        r.Stage = FragmentStage.ActivityCreated;
                        break;
                    case FragmentStage.ActivityCreated:
                        fragment.DoStart();
                        if (r.Dialog != null)
                            r.Dialog.Start();
                        r.Stage = FragmentStage.Started;
                        break;
                    case FragmentStage.Started:
                        fragment.DoResume();
                        r.Stage = FragmentStage.Resumed;
                        break;
                }
            }
            while (r.Stage > target)
            {
                switch (r.Stage)
                {
                    case FragmentStage.Resumed:
                        fragment.DoPause();
                        r.Stage = FragmentStage.Started;
                        break;
                    case FragmentStage.Started:
                        fragment.DoStop();
                        if (r.Dialog != null)
                            r.Dialog.Stop();
                        r.Stage = FragmentStage.ActivityCreated;
                        break;
                    case FragmentStage.ActivityCreated:
                        if (r.Dialog != null)
                            r.Dialog.DestroyView();
                        DestroyView(fragment);
                        r.Stage = FragmentStage.Created;
                        break;
                    case FragmentStage.Created:
                        if (r.View != null)
                            DestroyView(fragment);
                        fragment.DoDestroy();
                        fragment.DoDetach();
                        r.Stage = FragmentStage.None;
                        break;
                }
            }
        }

        private void CreateView(IFragment fragment)
        {
            FragmentRecord r = fragment.Record;
            if (r.View != null)
                return;
            ViewGroup container = r.Container;
            if (container == null && r.ContainerId != 0)
            {
                container = Activity.FindViewById(r.ContainerId) as ViewGroup;
                if (container == null)
                    throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + r.ContainerId.ToString("x") + " for fragment " + fragment.GetType().Name);
            }
            r.Container = container;
            View view = fragment.DoCreateView(Activity.LayoutInflater, container, null);
            r.View = view;
            if (view == null)
                return;
            if (container != null && r.Dialog == null)
                container.AddView(view);
            if (r.Hidden)
                view.Visibility = ViewStates.Gone;
            fragment.DoViewCreated(view, null);
        }

        private void DestroyView(IFragment fragment)
        {
            FragmentRecord r = fragment.Record;
            if (r.View == null)
                return;
            fragment.DoDestroyView();
            if (r.View.Parent is ViewGroup parent && (r.Dialog == null))
                parent.RemoveView(r.View);
            r.View = null;
            if (!r.FromLayout)
                r.Container = null;
        }

        private void RaiseBackStackChanged()
        {
            if (BackStackChanged != null)
                BackStackChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog fragment's dialog: made after the fragment's activity is created, shown when it starts, dismissed with its view; dismissing the dialog removes the fragment.</summary>
    internal sealed class DialogFragmentCore : IDialogOwner
    {
        private readonly IFragment _fragment;
        private readonly Func<Bundle, Dialog> _onCreateDialog;
        private readonly Action<Content.IDialogInterface> _onDismiss;
        private readonly Action<Content.IDialogInterface> _onCancel;
        private bool _removing;

        public DialogFragmentCore(IFragment fragment, Func<Bundle, Dialog> onCreateDialog, Action<Content.IDialogInterface> onDismiss, Action<Content.IDialogInterface> onCancel)
        {
            _fragment = fragment;
            _onCreateDialog = onCreateDialog;
            _onDismiss = onDismiss;
            _onCancel = onCancel;
        }

        public Dialog Dialog { get; private set; }
        public bool ShowsDialog = true;
        public bool Cancelable = true;

        public void Create()
        {
            _removing = false;
            if (!ShowsDialog)
                return;
            Dialog = _onCreateDialog(null);
            Dialog.OwnerFragment = this;
            Dialog.SetCancelable(Cancelable);
        }

        /// <summary>The fragment's view, once made, is the dialog's content.</summary>
        public void SetView()
        {
            if (Dialog != null && _fragment.Record.View != null)
                Dialog.SetContentView(_fragment.Record.View);
        }

        public void Start()
        {
            if (Dialog != null)
                Dialog.Show();
        }

        /// <summary>The fragment stopped (its activity went behind another): the dialog is hidden until it starts again.</summary>
        public void Stop()
        {
            if (Dialog != null)
                Dialog.Hide();
        }

        public void DestroyView()
        {
            if (Dialog == null)
                return;
            _removing = true;
            Dialog.Dismiss();
            Dialog = null;
        }

        /// <summary>DialogFragment.Dismiss: the fragment is removed (which dismisses its dialog); from another thread, on the main looper.</summary>
        public void Dismiss()
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                new Handler(Looper.MainLooper).Post(Dismiss);
                return;
            }
            FragmentRecord r = _fragment.Record;
            if (_removing || r.Engine == null || !r.Added)
            {
                if (Dialog != null)
                    Dialog.Dismiss();
                return;
            }
            _removing = true;
            var transaction = new TransactionCore();
            transaction.Add(OpKind.Remove, _fragment, 0, null);
            transaction.Commit(r.Engine, true);
        }

        public void OnDialogDismissed(Dialog dialog)
        {
            _onDismiss(dialog);
            if (!_removing)
                Dismiss();
        }

        public void OnDialogCancelled(Dialog dialog)
        {
            _onCancel(dialog);
        }
    }
}
