// Stands in for Mono.Android's Android.OS.Environment: the external storage is the sdcard/ folder of the app's
// data folder, with its Download folder as on a device.
using System.IO;

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = Path.Combine(Android.Content.Context.DataFolder, "sdcard");
                Directory.CreateDirectory(Path.Combine(path, DirectoryDownloads));
                return new Java.IO.File(path);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string path = Path.Combine(ExternalStorageDirectory.AbsolutePath, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
