// Stands in for Mono.Android's Android.Webkit, which callers import: file extensions to MIME types.
using System.Collections.Generic;

namespace Android.Webkit
{
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        private static readonly MimeTypeMap s_singleton = new MimeTypeMap();
        /// <summary>
        /// Only these twelve extensions are known here; any other gives null, though Android maps
        /// many more.
        /// </summary>
        private static readonly Dictionary<string, string> s_types = new Dictionary<string, string>
        {
            { "txt", "text/plain" }, { "html", "text/html" }, { "xml", "text/xml" }, { "json", "application/json" },
            { "pdf", "application/pdf" }, { "zip", "application/zip" }, { "png", "image/png" }, { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "mp4", "video/mp4" }, { "csv", "text/csv" },
        };

        public static MimeTypeMap Singleton
        {
            get { return s_singleton; }
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return extension != null && s_types.TryGetValue(extension.ToLowerInvariant(), out type) ? type : null;
        }
    }
}
