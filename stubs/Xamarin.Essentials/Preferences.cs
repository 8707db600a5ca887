// Stands in for Xamarin.Essentials.Preferences: values are kept as text in one JSON file. The file is
// Preferences.FilePath when set, else the path in XAMARIN_ESSENTIALS_PREFERENCES, else
// preferences.json under the user's local application data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        public const string PathVariable = "XAMARIN_ESSENTIALS_PREFERENCES";

        private static readonly object _lock = new object();

        public static string FilePath { get; set; }

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                var path = CurrentPath();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = CurrentPath();
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private static string CurrentPath()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                return FilePath;
            }
            var fromEnvironment = Environment.GetEnvironmentVariable(PathVariable);
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return fromEnvironment;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Xamarin.Essentials", "preferences.json");
        }
    }
}
