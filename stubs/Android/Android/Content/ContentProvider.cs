// Stands in for Mono.Android's Android.Content.ContentProvider and its [ContentProvider] attribute: a class that
// serves content URIs of the attribute's authorities; ContentResolver creates it once per process, sets its
// Context and calls OnCreate.
using System;
using Android.Database;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class ContentProvider : Java.Lang.Object
    {
        private Context _context;

        protected ContentProvider()
        {
        }

        public Context Context
        {
            get { return _context; }
        }

        public abstract bool OnCreate();

        public abstract ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);

        public abstract string GetType(Uri uri);

        public abstract Uri Insert(Uri uri, ContentValues values);

        public abstract int Delete(Uri uri, string selection, string[] selectionArgs);

        public abstract int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs);

        /// <summary>Sets the context and calls OnCreate, once.</summary>
        internal void AttachInfo(Context context)
        {
            if (_context != null)
                return;
            _context = context;
            OnCreate();
        }
    }

    /// <summary>Declares the class a content provider for the authorities; "@PACKAGE_NAME@" in one stands for the app's package name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }

        public bool Exported { get; set; }
    }
}
