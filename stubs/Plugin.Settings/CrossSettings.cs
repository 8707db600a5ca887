// Stands in for Xam.Plugins.Settings' Plugin.Settings.CrossSettings: one settings store per process,
// kept in the file named by PLUGIN_SETTINGS_FILE (read on each use), or Settings.json in the user's local data folder.
using System;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly object locker = new object();
        static string currentPath;
        static ISettings implementation;

        /// <summary>The store of the file the setting names now (an app started later in the process may name another).</summary>
        public static ISettings Current
        {
            get
            {
                lock (locker)
                {
                    var path = DefaultPath();
                    if (implementation == null || path != currentPath)
                    {
                        implementation = new FileSettings(path);
                        currentPath = path;
                    }
                    return implementation;
                }
            }
        }

        static string DefaultPath()
        {
            var path = Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE");
            if (!string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings", "Settings.json");
        }
    }
}
