// The Android host: dotnet run --project stubs/AndroidHost -- <app project folder or assembly> [--data <folder>]
// starts the app and reads commands from standard input (see Host.Help).
using System;
using System.IO;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string app = null;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else
                    app = args[i];
            }
            if (app == null)
            {
                Console.Error.WriteLine("usage: AndroidHost <app project folder or assembly> [--data <folder>]");
                return 2;
            }
            data = Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "android-host", Path.GetFileNameWithoutExtension(app.TrimEnd('/', '\\'))));
            System.Reflection.Assembly assembly = Host.Load(app);
            // the data folder is the app's current directory, as a device's root is (this process runs one app)
            Directory.CreateDirectory(data);
            Directory.SetCurrentDirectory(data);
            using (Host host = Host.Start(assembly, data, Console.Out))
            {
                Console.Out.WriteLine("data folder " + host.Thread.DataFolder + "; commands: " + Host.Help);
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (!host.Execute(line))
                        break;
                }
            }
            // the app's own foreground threads (a Bluetooth accept waiting) must not keep the process, as Android ends it
            Environment.Exit(0);
            return 0;
        }
    }
}
