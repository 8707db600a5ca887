// Stands in for Xam.Plugins.Settings' Plugin.Settings.CrossSettings: one settings store per process,
// kept in the file named by PLUGIN_SETTINGS_FILE, or Settings.json in the user's local data folder.
using System;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new FileSettings(DefaultPath()));

        public static ISettings Current => implementation.Value;

        static string DefaultPath()
        {
            var path = Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE");
            if (!string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings", "Settings.json");
        }
    }
}
