// Stand-in for the Miteto/Galaxy cloud service: starts Server on 127.0.0.1.
// Settings come from appsettings.json beside the program (or the file named by --settings),
// each overridden by the command line:
//   dotnet run --project stubs/MitetoServer -- [--port 5080] [--users users.json] [--software folder] [--settings file]
// A relative users file, software folder or limits file is read from the settings file's folder, else from the current folder.
// The limits file (setting limitsFile, the app's own limits.json asset) holds the standard limits each organization starts with.
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;

namespace MitetoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settingsFile = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            string portArg = null, usersArg = null, softwareArg = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--settings": settingsFile = args[i + 1]; break;
                    case "--port": portArg = args[i + 1]; break;
                    case "--users": usersArg = args[i + 1]; break;
                    case "--software": softwareArg = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: MitetoServer [--port N] [--users FILE] [--software FOLDER] [--settings FILE]");
                        return 2;
                }
            }

            var settings = File.Exists(settingsFile) ? JsonNode.Parse(File.ReadAllText(settingsFile)) : null;
            var port = portArg != null ? int.Parse(portArg) : (int?)settings?["port"] ?? 5080;
            var usersFile = usersArg;
            if (usersFile == null)
            {
                usersFile = (string)settings?["usersFile"] ?? "users.json";
                if (!Path.IsPathRooted(usersFile) && settings != null)
                    usersFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsFile)), usersFile);
            }

            var softwareFolder = softwareArg;
            if (softwareFolder == null && (string)settings?["softwareFolder"] != null)
                softwareFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsFile)), (string)settings["softwareFolder"]);

            var limitsFile = (string)settings?["limitsFile"];
            if (limitsFile != null)
                limitsFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsFile)), limitsFile);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            using (var server = Server.Start(port, usersFile, Console.WriteLine, softwareFolder, limitsFile))
            {
                Console.WriteLine($"Miteto stand-in listening on {server.BaseUrl} (users from {Path.GetFullPath(usersFile)})");
                stop.Wait();
            }
            return 0;
        }
    }
}
