// Stands in for Mono.Android's Android.OS.RemoteException.

namespace Android.OS
{
    public class RemoteException : Android.Util.AndroidException
    {
        public RemoteException(string message) : base(message)
        {
        }
    }
}
