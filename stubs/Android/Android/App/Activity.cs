// Stands in for Mono.Android's Android.App.Activity: one screen of the app, created and driven through its
// lifecycle on the main looper by the host (ActivityThread); each step is told to the application's lifecycle
// callbacks and to the framework fragments (Activity.Views.cs holds the view members and the FragmentManager).
using System;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial class Activity : Android.Views.ContextThemeWrapper
    {
        public Activity()
        {
        }

        public Activity(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The intent this activity was started with.</summary>
        public virtual Intent Intent { get; set; }

        public Application Application
        {
            get { return ActivityThread.Current == null ? null : ActivityThread.Current.Application; }
        }

        public bool IsFinishing { get; internal set; }

        public ComponentName ComponentName
        {
            get { return new ComponentName(this, GetType()); }
        }

        /// <summary>Whether this activity is the bottom of the app's task.</summary>
        public bool IsTaskRoot
        {
            get { return ActivityThread.Current.Activities.FirstOrDefault() == this; }
        }

        public bool IsDestroyed { get; internal set; }

        public virtual string Title { get; set; }

        /// <summary>The request code the activity below asked for when it started this one (-1 for none).</summary>
        internal int RequestCode { get; set; } = -1;

        internal Activity Caller { get; set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        /// <summary>How far the activity is in its lifecycle, in the steps its framework fragments take.</summary>
        internal FragmentStage Stage { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityStarted(this));
        }

        /// <summary>After OnStart, once the activity is set up.</summary>
        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            DispatchLifecycle(callbacks => callbacks.OnActivityDestroyed(this));
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            DispatchLifecycle(callbacks => callbacks.OnActivitySaveInstanceState(this, outState));
        }

        /// <summary>A configuration change the activity handles itself (none happens on the host).</summary>
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        /// <summary>The back key: pops the framework fragment back stack, else finishes the activity, unless a subclass takes it.</summary>
        public virtual void OnBackPressed()
        {
            if (_fragmentManager != null && _fragmentManager.Engine.PopBackStack())
                return;
            Finish();
        }

        public virtual void Finish()
        {
            ActivityThread.Current.FinishActivity(this);
        }

        /// <summary>Puts the app's task behind the launcher (nonRoot false: only from the task's root activity); false when it didn't move.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            return ActivityThread.Current.MoveTaskToBack(this, nonRoot);
        }

        /// <summary>The animations of the switch just asked for; nothing is drawn here.</summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.Current.StartActivity(this, intent, requestCode);
        }

        public virtual void StartActivityForResult(Type type, int requestCode)
        {
            StartActivityForResult(new Intent(this, type), requestCode);
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        /// <summary>Every permission is granted here: the answer is posted back as the user's.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var granted = Array.ConvertAll(permissions, p => Android.Content.PM.Permission.Granted);
            new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, granted));
        }

        internal void PerformCreate(Bundle savedInstanceState) { MoveFragments(FragmentStage.Created); OnCreate(savedInstanceState); MoveFragments(FragmentStage.ActivityCreated); }
        internal void PerformStart() { OnStart(); MoveFragments(FragmentStage.Started); }
        internal void PerformPostCreate(Bundle savedInstanceState) { OnPostCreate(savedInstanceState); }
        internal void PerformRestart() { OnRestart(); }
        internal void PerformResume() { OnResume(); MoveFragments(FragmentStage.Resumed); }
        internal void PerformPause() { MoveFragments(FragmentStage.Started); OnPause(); }
        internal void PerformStop() { MoveFragments(FragmentStage.ActivityCreated); OnStop(); }
        internal void PerformDestroy() { IsDestroyed = true; MoveFragments(FragmentStage.None); OnDestroy(); }
        internal void PerformNewIntent(Intent intent) { OnNewIntent(intent); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }

        private void MoveFragments(FragmentStage stage)
        {
            Stage = stage;
            DispatchFragmentStage(stage);
        }

        /// <summary>The framework fragment manager follows the activity (Activity.Views.cs).</summary>
        partial void DispatchFragmentStage(FragmentStage stage);

        private void DispatchLifecycle(Action<Application.IActivityLifecycleCallbacks> call)
        {
            if (Application != null)
                Application.DispatchActivityLifecycle(call);
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }
}
