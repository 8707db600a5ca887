using System.Threading.Tasks;

namespace Gemini.Services
{
    /// <summary>
    /// File helpers that read a resource file asynchronously and create local files from an asset
    /// or from a URL.
    /// </summary>
    public interface IFileService
    {
        Task<string> ReadResourceFileAsync(string filename);
        string CreateLocalFileFromAsset(string sourceFileName, string destPath);
        void CreateLocalFileFromUrl(string sourceFileUrl, string destPath, string destFileName);
    }
}
