using System.IO.Compression;

namespace LANLADOR.AppShell.Services.Android.Internals
{
    /// <summary>
    /// Extracts a zip archive into a folder.
    /// </summary>
    public class Unzip
    {
        private readonly string _zipPath;

        public Unzip(string zipPath)
        {
            _zipPath = zipPath;
        }

        public void ExtractToDirectory(string extractPath)
        {
            ZipFile.ExtractToDirectory(_zipPath, extractPath, true);
        }
    }
}
