// Stands in for Mono.Android's Android.App.Service: a context the host creates for StartService or a bind
// (sync adapters, authenticators); clients reach it through the binder OnBind returns.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract partial class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public Application Application
        {
            get { return ActivityThread.Current == null ? null : ActivityThread.Current.Application; }
        }

        public void StopSelf()
        {
            ActivityThread.Current.StopService(this);
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }
}
