// Stands in for Mono.Android's Android.Content.ContentUris: row ids appended to and read from content URIs.
using System.Globalization;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public static class ContentUris
    {
        /// <summary>"content://a/project/" and 5 give "content://a/project/5".</summary>
        public static Uri WithAppendedId(Uri contentUri, long id)
        {
            return contentUri.BuildUpon().AppendEncodedPath(id.ToString(CultureInfo.InvariantCulture)).Build();
        }
    }
}
