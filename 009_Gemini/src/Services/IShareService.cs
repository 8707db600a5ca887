/*
 * Two sharing contracts. The first shares one project's results or all results from an activity,
 * with a help view, and defaults to the ATD format. The second sends email and shares one or many
 * files, with an optional target directory.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Java.IO;

namespace Gemini.Services
{
    public interface IShareResultsService
    {
        Task<bool> ShareProjectResults(Activity activity, string pid, ResultsFormat format = ResultsFormat.ATD);
        Task<bool> ShareAllResults(Activity activity, ResultsFormat format = ResultsFormat.ATD);
        void ShowHelp(Activity activity, ResultsFormat format = ResultsFormat.ATD);
    }
    
    public interface IShareService
    {
        bool SendEmail(string message);
        void ShareFile(File file, string targetDir = null);
        void ShareFiles(List<File> files, string targetDir = null);
    }
}
