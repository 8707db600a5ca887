// Stands in for Mono.Android's Android.Content.BroadcastReceiver.

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
