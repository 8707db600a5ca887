// Stands in for Mono.Android's Android.Database.ContentObserver: told of changes to the content it watches; with a
// handler the change is delivered on that handler's looper.
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Database
{
    public abstract class ContentObserver : Java.Lang.Object
    {
        private readonly Handler _handler;

        protected ContentObserver(Handler handler)
        {
            _handler = handler;
        }

        /// <summary>Whether the observer also wants the changes it caused itself; false unless overridden.</summary>
        public virtual bool DeliverSelfNotifications()
        {
            return false;
        }

        public virtual void OnChange(bool selfChange)
        {
        }

        public virtual void OnChange(bool selfChange, Uri uri)
        {
            OnChange(selfChange);
        }

        /// <summary>Posts OnChange to the handler, or calls it at once when there is none.</summary>
        public void DispatchChange(bool selfChange, Uri uri)
        {
            if (_handler == null)
                OnChange(selfChange, uri);
            else
                _handler.Post(() => OnChange(selfChange, uri));
        }
    }
}
