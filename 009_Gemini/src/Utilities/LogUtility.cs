/*
 * Captures the Android system log by running logcat with -d, which dumps the current buffer and
 * exits, then reads the process output to the end and destroys the process.
 */
namespace Gemini.Utilities {
    using Java.Lang;
    using System.IO;
    using System.Threading.Tasks;


    public static class LogUtility {

        public static async Task<string> ReadSystemLog() {
            Process process = Runtime.GetRuntime().Exec(LOG_CAT_COMMAND);
            var reader = new StreamReader(process.InputStream);
            string systemLog = await reader.ReadToEndAsync();
            reader.Close();
            process.Destroy();
            return systemLog;
        }

        private static readonly string LOG_CAT_COMMAND = "logcat -d";
    }
}
