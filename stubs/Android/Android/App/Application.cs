// Stands in for Mono.Android's Android.App.Application: the app's process-wide context, created once by the
// host before the first activity; its activity lifecycle callbacks hear each step of every activity.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public partial class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The running app's application context.</summary>
        public static Context Context
        {
            get { return ActivityThread.Current == null ? null : ActivityThread.Current.Application; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory(Android.Content.TrimMemory level)
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_lifecycleCallbacks)
                _lifecycleCallbacks.Add(callback);
        }

        internal void DispatchActivityLifecycle(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (_lifecycleCallbacks)
                callbacks = _lifecycleCallbacks.ToArray();
            foreach (IActivityLifecycleCallbacks callback in callbacks)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }
}
