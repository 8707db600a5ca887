// Stands in for Mono.Android's Android.App.Application: the app's process-wide context, created once by the
// host before the first activity.
using Android.Content;

namespace Android.App
{
    public partial class Application : ContextWrapper
    {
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
    }
}
