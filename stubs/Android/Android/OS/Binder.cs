// Stands in for Mono.Android's Android.OS.IBinder and Binder.

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
