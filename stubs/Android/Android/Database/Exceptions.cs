// Stands in for Mono.Android's Android.Database exceptions: a cursor read outside its rows, or after it was closed.

namespace Android.Database
{
    public class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
    {
        public CursorIndexOutOfBoundsException(int index, int size) : base("Index " + index + " requested, with a size of " + size)
        {
        }
    }

    public class StaleDataException : Java.Lang.RuntimeException
    {
        public StaleDataException(string message) : base(message)
        {
        }
    }
}
