// Stands in for Mono.Android's Android.Database.DataSetObserver: told when a data set changes or becomes invalid.

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }
}
