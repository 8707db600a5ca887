// Stands in for Mono.Android's Android.App.Dialog: a window over the activity with its own views. Shown dialogs
// are kept in order (Dialog.Showing) so the host can see and work the one on top; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly object s_lock = new object();
        private static readonly List<Dialog> s_showing = new List<Dialog>();

        private bool _created;
        private bool _hidden;
        private IDialogInterfaceOnDismissListener _onDismissListener;
        private IDialogInterfaceOnCancelListener _onCancelListener;
        private IDialogInterfaceOnShowListener _onShowListener;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        protected Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : this(context)
        {
            Cancelable = cancelable;
            _onCancelListener = cancelListener;
        }

        public Context Context { get; private set; }

        public Window Window { get; private set; }

        public bool IsShowing { get; private set; }

        /// <summary>Whether back (and a tap outside) cancels the dialog.</summary>
        internal bool Cancelable { get; private set; } = true;

        internal bool CanceledOnTouchOutside { get; private set; } = true;

        /// <summary>The title as set, or null.</summary>
        public string Title { get; private set; }

        /// <summary>The dialogs on screen, the last on top.</summary>
        public static IList<Dialog> Showing
        {
            get
            {
                lock (s_lock)
                {
                    return s_showing.ToList();
                }
            }
        }

        /// <summary>The dialog fragment that owns this dialog, if any (it hears dismiss and cancel).</summary>
        internal IDialogOwner OwnerFragment { get; set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public event EventHandler ShowEvent;

        public View CurrentFocus
        {
            get { return Window.CurrentFocus; }
        }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public virtual void SetTitle(int titleId)
        {
            SetTitle(Context.GetString(titleId));
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
            if (cancel)
                Cancelable = true;
        }

        public void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.SetContentView(view);
        }

        public View FindViewById(int id)
        {
            EnsureCreated();
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
        {
            _onDismissListener = listener;
        }

        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
        {
            _onCancelListener = listener;
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener)
        {
            _onShowListener = listener;
        }

        public void Create()
        {
            EnsureCreated();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>Puts the dialog on top of the screen: OnCreate the first time, OnStart, then the show listeners (a hidden one just shows again).</summary>
        public virtual void Show()
        {
            if (IsShowing)
            {
                if (_hidden)
                {
                    _hidden = false;
                    lock (s_lock)
                    {
                        s_showing.Add(this);
                    }
                }
                return;
            }
            EnsureCreated();
            IsShowing = true;
            lock (s_lock)
            {
                s_showing.Add(this);
            }
            OnStart();
            if (_onShowListener != null)
                _onShowListener.OnShow(this);
            if (ShowEvent != null)
                ShowEvent(this, EventArgs.Empty);
        }

        /// <summary>Takes the dialog off the screen without dismissing it: it still counts as showing, and Show or Dismiss end the hiding.</summary>
        public void Hide()
        {
            if (!IsShowing || _hidden)
                return;
            _hidden = true;
            lock (s_lock)
            {
                s_showing.Remove(this);
            }
        }

        /// <summary>Takes the dialog off the screen and tells the dismiss listeners; from another thread, on the main looper (as Android posts it).</summary>
        public virtual void Dismiss()
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                new Handler(Looper.MainLooper).Post(Dismiss);
                return;
            }
            if (!IsShowing)
                return;
            Remove();
            OnStop();
            if (_onDismissListener != null)
                _onDismissListener.OnDismiss(this);
            if (DismissEvent != null)
                DismissEvent(this, EventArgs.Empty);
            if (OwnerFragment != null)
                OwnerFragment.OnDialogDismissed(this);
        }

        /// <summary>Tells the cancel listeners, then dismisses.</summary>
        public virtual void Cancel()
        {
            if (_onCancelListener != null)
                _onCancelListener.OnCancel(this);
            if (CancelEvent != null)
                CancelEvent(this, EventArgs.Empty);
            if (OwnerFragment != null)
                OwnerFragment.OnDialogCancelled(this);
            Dismiss();
        }

        /// <summary>Back: a cancelable dialog is cancelled.</summary>
        public virtual void OnBackPressed()
        {
            if (Cancelable)
                Cancel();
        }

        private void EnsureCreated()
        {
            if (_created)
                return;
            _created = true;
            OnCreate(null);
        }

        private void Remove()
        {
            IsShowing = false;
            _hidden = false;
            lock (s_lock)
            {
                s_showing.Remove(this);
            }
        }
    }

    /// <summary>What a dialog tells the dialog fragment that owns it.</summary>
    internal interface IDialogOwner
    {
        void OnDialogDismissed(Dialog dialog);
        void OnDialogCancelled(Dialog dialog);
    }
}
