// Stands in for Mono.Android's Android.Content.AsyncTaskLoader and CursorLoader: a loader whose LoadInBackground
// runs a ContentResolver query on the calling thread.
using Android.Database;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class AsyncTaskLoader : Java.Lang.Object
    {
        protected AsyncTaskLoader(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Loads the result on the calling thread.</summary>
        public Java.Lang.Object LoadInBackground()
        {
            return OnLoadInBackground();
        }

        // The loaded result; CursorLoader's LoadInBackground gives the same as a cursor.
        protected abstract Java.Lang.Object OnLoadInBackground();
    }

    public class CursorLoader : AsyncTaskLoader
    {
        private readonly Uri _uri;
        private readonly string[] _projection;
        private readonly string _selection;
        private readonly string[] _selectionArgs;
        private readonly string _sortOrder;

        public CursorLoader(Context context, Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) : base(context)
        {
            _uri = uri;
            _projection = projection;
            _selection = selection;
            _selectionArgs = selectionArgs;
            _sortOrder = sortOrder;
        }

        /// <summary>The query's cursor, or null when the provider gave none.</summary>
        public new ICursor LoadInBackground()
        {
            return Context.ContentResolver.Query(_uri, _projection, _selection, _selectionArgs, _sortOrder);
        }

        protected override Java.Lang.Object OnLoadInBackground()
        {
            return (Java.Lang.Object)LoadInBackground();
        }
    }
}
