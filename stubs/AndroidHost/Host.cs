// The Android host: loads an app (a project folder, built first when it has no build, or an assembly), starts it
// through the Android stand-in's ActivityThread on a data folder, and runs typed commands on its screens, on the
// main looper. Toasts, notifications, wake locks and intents that leave the app are printed as they happen (the
// ActivityThread prints them on the host's output). Tests drive it in-process with Start, Execute and Screen.
using System;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public sealed class Host : IDisposable
    {
        public const string Help = "dump, click <id or text>, text <id or text> <value>, item <list> <n>, menu <id or title>, back, scan <text>, broadcast <action> [<extra>=<value>...], wait <ms>, quit";

        private Host(ActivityThread thread)
        {
            Thread = thread;
        }

        public ActivityThread Thread { get; }

        /// <summary>
        /// The app's assembly: a .dll path, or a project folder (or .csproj) whose build output is used, built
        /// first when missing. Its folder becomes the resources' base folder and the place its libraries load from.
        /// </summary>
        public static Assembly Load(string appPath)
        {
            string dll = appPath;
            if (!appPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                string project = Directory.Exists(appPath) ? Directory.GetFiles(appPath, "*.csproj").Single() : appPath;
                Match name = Regex.Match(File.ReadAllText(project), "<AssemblyName>(.*?)</AssemblyName>");
                string assemblyName = name.Success ? name.Groups[1].Value : Path.GetFileNameWithoutExtension(project);
                dll = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(project)), "bin", "Debug", "net10.0", assemblyName + ".dll");
                if (!File.Exists(dll))
                    Build(project);
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(dll));
            Android.Content.Res.Resources.BaseFolder = folder;
            AssemblyLoadContext.Default.Resolving += (context, assemblyName) =>
            {
                string path = Path.Combine(folder, assemblyName.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, library) =>
            {
                string native = Directory.Exists(Path.Combine(folder, "runtimes"))
                    ? Directory.GetFiles(Path.Combine(folder, "runtimes"), "*" + library + "*", SearchOption.AllDirectories)
                        .FirstOrDefault(f => f.Contains(System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier))
                    : null;
                return native == null ? IntPtr.Zero : System.Runtime.InteropServices.NativeLibrary.Load(native);
            };
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(dll);
        }

        private static void Build(string project)
        {
            Console.Error.WriteLine("building " + project + " ...");
            using (Process build = Process.Start(new ProcessStartInfo("dotnet", "build \"" + project + "\"") { RedirectStandardOutput = true }))
            {
                build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                if (build.ExitCode != 0)
                    throw new InvalidOperationException("dotnet build " + project + " failed");
            }
        }

        /// <summary>Starts the app on the data folder, after ending any app this process ran before.</summary>
        public static Host Start(Assembly app, string dataFolder, TextWriter output)
        {
            Reset();
            var host = new Host(ActivityThread.Start(app, dataFolder, output));
            host.Settle();
            return host;
        }

        /// <summary>Ends the app and clears what the stand-ins keep per process, so another app (or test) starts clean.</summary>
        private static void Reset()
        {
            if (ActivityThread.Current != null)
                ActivityThread.Reset();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false).Wait();
            Xamarin.Forms.Forms.Reset();
        }

        public void Dispose()
        {
            Reset();
        }

        private void Print(string line)
        {
            Thread.Print(line);
        }

        /// <summary>Lets the main looper run what the last step posted, and the shown Forms page get its Appearing.</summary>
        private void Settle()
        {
            Thread.WaitIdle();
            System.Threading.Thread.Sleep(50);
            Thread.WaitIdle();
            Thread.Run(() => (Thread.CurrentActivity as FormsAppCompatActivity)?.ShowCurrentPage());
            Thread.WaitIdle();
        }

        /// <summary>Runs one command line; false for quit. A command that cannot be done prints why ("? ...").</summary>
        public bool Execute(string line)
        {
            string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            string command = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            if (command == "quit" || command == "exit")
                return false;
            string error;
            try
            {
                error = Run(command, rest);
            }
            catch (TargetInvocationException e)
            {
                error = (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message;
            }
            if (error != null)
                Print("? " + error);
            return true;
        }

        private string Run(string command, string rest)
        {
            switch (command)
            {
                case "dump":
                    Print(Screen().TrimEnd());
                    return null;
                case "click":
                    return OnScreen(a => ViewScreen.Click(a, rest), a => FormsScreen.Click(a, rest));
                case "text":
                    string[] parts = rest.Split(new[] { ' ' }, 2);
                    string value = parts.Length > 1 ? parts[1] : "";
                    return OnScreen(a => ViewScreen.Text(a, parts[0], value), a => FormsScreen.Text(a, parts[0], value));
                case "item":
                    int space = rest.LastIndexOf(' ');
                    int n;
                    if (space < 0 || !int.TryParse(rest.Substring(space + 1), out n))
                        return "item <list> <n>";
                    string list = rest.Substring(0, space).Trim();
                    return OnScreen(a => ViewScreen.Item(a, list, n), a => FormsScreen.Item(a, list, n));
                case "menu":
                    return OnScreen(a => ViewScreen.Menu(a, rest), a => FormsScreen.Menu(a, rest));
                case "back":
                    return Back();
                case "scan":
                    ZXing.Mobile.MobileBarcodeScanner.Deliver(rest);
                    Settle();
                    return null;
                case "broadcast":
                    return Broadcast(rest);
                case "wait":
                    int ms;
                    if (!int.TryParse(rest, out ms))
                        return "wait <ms>";
                    System.Threading.Thread.Sleep(ms);
                    Settle();
                    return null;
                default:
                    return "commands: " + Help;
            }
        }

        /// <summary>What the user sees now, as dump prints it.</summary>
        public string Screen()
        {
            var text = new StringWriter();
            Thread.Run(() =>
            {
                Activity activity = Thread.CurrentActivity;
                if (activity == null)
                {
                    text.WriteLine("(no activity: the app has finished)");
                    return;
                }
                var forms = activity as FormsAppCompatActivity;
                if (forms == null)
                {
                    ViewScreen.Dump(activity, text);
                    return;
                }
                FormsScreen.Dump(forms, text);
                if (Dialog.Showing.Count > 0)
                    ViewScreen.Dump(activity, text);
            });
            return text.ToString();
        }

        /// <summary>Waits until the screen shows the text (up to the timeout); true when it does.</summary>
        public bool WaitFor(string text, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Settle();
                if (Screen().Contains(text))
                    return true;
                if (clock.ElapsedMilliseconds > timeoutMs)
                    return false;
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>A command on the activity shown: an open dialog and a plain activity take the view screen, a Forms page the Forms screen.</summary>
        private string OnScreen(Func<Activity, string> views, Func<FormsAppCompatActivity, string> forms)
        {
            Activity activity = Thread.CurrentActivity;
            if (activity == null)
                return "no activity";
            string error = Thread.Run(() => activity is FormsAppCompatActivity page && Dialog.Showing.Count == 0 ? forms(page) : views(activity));
            Settle();
            return error;
        }

        private string Back()
        {
            Activity activity = Thread.CurrentActivity;
            if (activity == null)
                return "no activity";
            bool done = Thread.Run(() => ViewScreen.Back(activity) || activity is FormsAppCompatActivity && FormsScreen.Back());
            if (!done)
                Thread.Back();
            Settle();
            return null;
        }

        /// <summary>broadcast &lt;action&gt; [&lt;extra&gt;=&lt;value&gt;...]: sent to the app as the system would.</summary>
        private string Broadcast(string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "broadcast <action> [<extra>=<value>...]";
            var intent = new Intent(words[0]);
            foreach (string extra in words.Skip(1))
            {
                int equals = extra.IndexOf('=');
                if (equals <= 0)
                    return "extras are <name>=<value>";
                intent.PutExtra(extra.Substring(0, equals), extra.Substring(equals + 1));
            }
            Thread.Run(() => Thread.Application.SendBroadcast(intent));
            Settle();
            return null;
        }
    }
}
