/*
 * Starts the Instrument program under stubs as a child process with test settings of its own. The
 * constructor reads instrument.json from the repository root, then overrides the port with 0, the
 * storage folder with a fresh temporary folder holding StoredFile, and the MPO switch channel
 * count. It writes the result next to that folder and starts the program with dotnet. The
 * listening port is read from the program's first stdout line. Dispose ends the process and
 * deletes both the settings file and the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Gemini.Tests.Instrument
{
    /// <summary>
    /// The instrument stand-in (stubs/Instrument) run as its own process, with its own settings: any free
    /// port on 127.0.0.1 and a storage folder holding one file.
    /// </summary>
    public class InstrumentProcess : IDisposable
    {
        public const string StoredFile = "session.log";

        private readonly Process _process;
        private readonly string _storage;
        private readonly string _settingsPath;

        public InstrumentProcess() : this(0)
        {
        }

        /// <summary>With an MPO switch of that many channels joined to the module (0: none).</summary>
        protected InstrumentProcess(int mpoSwitchChannels)
        {
            string root = RepositoryRoot();
            // Settings stays public so that tests can compare results with the same values the
            // program was given.
            Settings = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "Instrument", "instrument.json")));
            _storage = Directory.CreateTempSubdirectory("instrument").FullName;
            File.WriteAllText(Path.Combine(_storage, StoredFile), "held by the instrument");
            Settings["port"] = 0;
            Settings["storageFolder"] = _storage;
            Settings["mpoSwitchChannels"] = mpoSwitchChannels;
            // The settings file sits beside the storage folder rather than inside it, so deleting
            // the folder does not remove it; Dispose deletes both.
            _settingsPath = _storage + ".json";
            File.WriteAllText(_settingsPath, Settings.ToString());

            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{InstrumentDll(root)}\" \"{_settingsPath}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // Stderr is drained with an empty handler so a full stderr pipe cannot block the
            // child.
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            var firstLine = _process.StandardOutput.ReadLineAsync();
            // The result is null when no line comes within 30 s, or when the process closes stdout
            // first.
            string line = firstLine.Wait(TimeSpan.FromSeconds(30)) ? firstLine.Result : null;
            if (line == null)
            {
                // Kills the process and deletes the files that were just written before the
                // constructor throws.
                Dispose();
                throw new InvalidOperationException("The instrument stand-in did not start.");
            }
            Port = int.Parse(Regex.Match(line, @"127\.0\.0\.1:(\d+)").Groups[1].Value);
        }

        public JObject Settings { get; }

        public int Port { get; }

        public void Dispose()
        {
            // Kills the process only while it is still running.
            if (!_process.HasExited)
                _process.Kill();
            _process.Dispose();
            File.Delete(_settingsPath);
            Directory.Delete(_storage, true);
        }

        private static string RepositoryRoot()
        {
            // Walks up from the test binaries' folder to the first one that holds Gemini.sln.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Gemini.sln")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("Gemini.sln not found above " + AppContext.BaseDirectory);
        }

        /// <summary>The built stand-in; built here when the solution build has not done it.</summary>
        private static string InstrumentDll(string root)
        {
            string project = Path.Combine(root, "stubs", "Instrument");
            // The Debug build for net10.0; the project is built only when this file is missing.
            string dll = Path.Combine(project, "bin", "Debug", "net10.0", "Instrument.dll");
            if (!File.Exists(dll))
            {
                using (var build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{project}\" -c Debug -v q") { UseShellExecute = false }))
                    build.WaitForExit();
            }
            return dll;
        }
    }
}
