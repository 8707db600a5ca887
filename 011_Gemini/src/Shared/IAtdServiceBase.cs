using System.Threading.Tasks;

namespace Gemini.Shared
{
    /// <summary>
    /// Saves projects to files below a root folder.
    /// </summary>
    /// <typeparam name="AppModel">The application model being saved.</typeparam>
    public interface IAtdServiceBase<AppModel>
    {
        /// <summary>
        /// Returns a string result for the export; progress is optional and may be null.
        /// </summary>
        string SaveAllProjectsToFiles(string rootFolder, ReportGenerationProgress progress = null);

        /// <summary>
        /// Async form of SaveAllProjectsToFiles, with the same arguments and result.
        /// </summary>
        Task<string> SaveAllProjectsToFilesAsync(string rootFolder, ReportGenerationProgress progress = null);

        string SaveProjectToFiles(string pid, string rootFolder, ReportGenerationProgress progress = null);

        Task<string> SaveProjectToFilesAsync(string pid, string rootFolder, ReportGenerationProgress progress = null);
    }
}
