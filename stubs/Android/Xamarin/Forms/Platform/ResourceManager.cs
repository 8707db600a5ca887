// Stands in for Xamarin.Forms.Platform.Android's ResourceManager: drawable ids by file name.
using System.IO;

namespace Xamarin.Forms.Platform.Android
{
    public static class ResourceManager
    {
        /// <summary>The id of the drawable named like the file (without its extension), else 0.</summary>
        public static int GetDrawableByName(string name)
        {
            return global::Android.Content.Res.Resources.FindId("Drawable", Path.GetFileNameWithoutExtension(name));
        }
    }
}
