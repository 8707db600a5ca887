// Stands in for Mono.Android's Android.App.Service: a context whose clients bind to the binder OnBind returns.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract partial class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
    }
}
