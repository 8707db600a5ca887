/*
 * Reads this app's entries back from the Android system log rather than from files. ReadLog runs
 * logcat on a worker task and keeps only matching lines, and GetEnvironmentDetails gives a
 * one-line device description. The file-oriented members return an empty list and a null
 * directory.
 */
using Android.Util;
using System;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// A simple class that reads data from the console log
    /// </summary>
    public partial class ConsoleLogReader : Interfaces.ILogReader
    {
        public ConsoleLogReader()
        {
        }

        public async Task<string> ReadLog()
        {
            string log = await Task.Run(() =>
            {
                Java.Lang.StringBuilder sb = new Java.Lang.StringBuilder();

                try
                {
                    // The -d flag makes logcat dump the current buffer and exit, so the read loop
                    // below ends when that output ends.
                    Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec("logcat -d");

                    string processId = global::Android.OS.Process.MyPid().ToString() ?? "";

                    Java.IO.BufferedReader bufferedReader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(process.InputStream));

                    string line;
                    while ((line = bufferedReader.ReadLine()) != null)
                    {
                        // A line is kept only if it contains this process id as text and also one
                        // of the two tags. For example, a line with the pid and "E/ERROR" is
                        // appended with a trailing newline.
                        if (line.Contains(processId))
                        {
                            if (line.Contains("I/INFORMATION") || line.Contains("E/ERROR"))
                            {
                                sb.Append(line + "\n");
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the lines gathered before the exception are still returned.
                    Console.WriteLine(string.Format("{0}.ReadLog() crashed on Exception: {1}", this.GetType(), ex));
                }

                return sb.ToString();
            });

            return log;
        }

        /// <summary>
        /// The console log is the system's, not files of the app: there are none to list.
        /// </summary>
        public string[] GetLogFiles()
        {
            return new string[0];
        }

        public string GetLogDir()
        {
            return null;
        }

        public string GetEnvironmentDetails()
        {
            return string.Format("Device : {0} {1} {2}\n", global::Android.OS.Build.Manufacturer, global::Android.OS.Build.Brand, global::Android.OS.Build.Model);
        }
    }
}
