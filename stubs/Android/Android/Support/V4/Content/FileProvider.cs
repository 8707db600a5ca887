// Stands in for the support library's Android.Support.V4.Content.FileProvider: a file's content URI under the
// provider's authority. The app's provider paths are not part of the project, so every file is shared under one
// root named "root", as a provider whose paths are <root-path name="root" path="/"/> shares it.
using System.Linq;
using Android.Content;

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string path = System.IO.Path.GetFullPath(file.Path);
            string encoded = string.Join("/", path.Split('/').Select(System.Uri.EscapeDataString));
            return Android.Net.Uri.Parse("content://" + authority + "/root" + encoded);
        }
    }
}
