// Stands in for Mono.Android's Android.Runtime.IJavaObject: what every Java peer (and every listener
// interface) has; Java.Lang.Object's public Handle fulfils it.
namespace Android.Runtime
{
    public interface IJavaObject : System.IDisposable
    {
        System.IntPtr Handle { get; }
    }
}
