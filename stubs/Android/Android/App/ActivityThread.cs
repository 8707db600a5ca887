// Stands in for Android's ActivityThread, the runtime of an app's process: it creates the app's [Application]
// and its MainLauncher activity, keeps the activity stack (StartActivity, Finish, results, Back), creates the
// services that StartService and binds name, and delivers broadcasts to the app's [BroadcastReceiver]s. Everything
// runs on the main looper. What Android shows the user (toasts, notifications, intents that leave the app) is
// printed on Output, the host's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public sealed class ActivityThread
    {
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private readonly object _outputLock = new object();
        private Type[] _types;
        private Dictionary<string, string> _environment;
        private static readonly string[] s_appEnvironment = { "HOME", "PLUGIN_SETTINGS_FILE", "XAMARIN_ESSENTIALS_PREFERENCES" };

        private ActivityThread(Assembly app, string dataFolder, TextWriter output)
        {
            AppAssembly = app;
            DataFolder = Path.GetFullPath(dataFolder);
            Output = output ?? Console.Out;
        }

        /// <summary>The running app, or null before Start and after Reset.</summary>
        public static ActivityThread Current { get; private set; }

        public Assembly AppAssembly { get; }

        /// <summary>The app's data folder: files/, shared_prefs/, databases/, accounts and the external storage.</summary>
        public string DataFolder { get; }

        /// <summary>Where the host shows what Android would show the user.</summary>
        public TextWriter Output { get; }

        public Application Application { get; private set; }

        /// <summary>The activity stack, bottom first.</summary>
        public IReadOnlyList<Activity> Activities
        {
            get { lock (_activities) return _activities.ToList(); }
        }

        /// <summary>The app's task is behind the launcher (MoveTaskToBack): its top activity is stopped until BringTaskToFront.</summary>
        public bool InBackground { get; private set; }

        /// <summary>The activity on top, the one the user sees; null when the app has none left.</summary>
        public Activity CurrentActivity
        {
            get { lock (_activities) return _activities.LastOrDefault(); }
        }

        /// <summary>
        /// Starts an app: the data folder becomes its home (so Environment's Personal folder, the app's own files
        /// on Android, is its Documents/ folder), then on the main looper its [Application] class (or a plain Application) is created,
        /// and its MainLauncher activity started.
        /// </summary>
        public static ActivityThread Start(Assembly app, string dataFolder, TextWriter output = null)
        {
            if (Current != null)
                throw new InvalidOperationException("An app is already running; Reset first.");
            Android.Bluetooth.BluetoothSocket.AppEnded(false);
            var thread = new ActivityThread(app, dataFolder, output);
            thread._environment = s_appEnvironment.ToDictionary(name => name, System.Environment.GetEnvironmentVariable);
            Directory.CreateDirectory(Path.Combine(thread.DataFolder, "Documents"));
            Directory.CreateDirectory(Path.Combine(thread.DataFolder, ".local", "share"));
            System.Environment.SetEnvironmentVariable("HOME", thread.DataFolder);
            System.Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_FILE", Path.Combine(thread.DataFolder, "shared_prefs", "settings.json"));
            System.Environment.SetEnvironmentVariable("XAMARIN_ESSENTIALS_PREFERENCES", Path.Combine(thread.DataFolder, "shared_prefs", "preferences.json"));
            Current = thread;
            thread.Run(() =>
            {
                Type applicationType = thread.AppTypes.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                thread.Application = applicationType == null ? new Application() : (Application)CreateComponent(applicationType);
                thread.Application.OnCreate();
                Type launcher = thread.AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher == null)
                    throw new InvalidOperationException(app.GetName().Name + " has no [Activity(MainLauncher = true)].");
                thread.StartActivity(thread.Application, new Intent(thread.Application, launcher).SetAction(Intent.ActionMain), -1);
            });
            thread.WaitIdle();
            return thread;
        }

        /// <summary>Ends the running app (its activities are destroyed) and forgets it, so another can start in this process; the process's home is its own again.</summary>
        public static void Reset()
        {
            ActivityThread thread = Current;
            if (thread != null)
            {
                thread.Run(() =>
                {
                    foreach (Activity activity in thread.Activities.AsEnumerable().Reverse())
                    {
                        activity.IsFinishing = true;
                        activity.PerformPause();
                        activity.PerformStop();
                        activity.PerformDestroy();
                    }
                    foreach (Service service in thread._services.Values)
                        service.OnDestroy();
                    thread.Application.OnTerminate();
                });
            }
            Current = null;
            if (thread != null)
                foreach (var variable in thread._environment)
                    System.Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            Context.ClearReceivers();
            ContentResolver.ResetSync();
            ZXing.Mobile.MobileBarcodeScanner.Reset();
            NotificationManager.Reset();
            Android.Bluetooth.BluetoothSocket.AppEnded(true);
        }

        /// <summary>Runs an action on the main looper and waits for it; its exception is rethrown here.</summary>
        public void Run(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error.Message, error);
        }

        public T Run<T>(Func<T> function)
        {
            T result = default(T);
            Run(() => { result = function(); });
            return result;
        }

        /// <summary>Waits until the main looper has run what was posted so far, and what that posted in turn.</summary>
        public void WaitIdle()
        {
            for (int i = 0; i < 3; i++)
                Run(() => { });
        }

        /// <summary>One line on the host's screen.</summary>
        public void Print(string line)
        {
            lock (_outputLock)
            {
                Output.WriteLine(line);
                Output.Flush();
            }
        }

        /// <summary>A component of the app made as Xamarin makes it: its parameterless constructor, else the one taking a Java handle.</summary>
        private static object CreateComponent(Type type)
        {
            if (type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        }

        /// <summary>The app's types and those of the libraries it references (their manifests merge into the app's).</summary>
        internal IEnumerable<Type> AppTypes
        {
            get
            {
                if (_types == null)
                {
                    var seen = new HashSet<string>();
                    var assemblies = new List<Assembly>();
                    var pending = new Stack<Assembly>(new[] { AppAssembly });
                    while (pending.Count > 0)
                    {
                        Assembly assembly = pending.Pop();
                        if (!seen.Add(assembly.GetName().Name))
                            continue;
                        if (!assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                            continue;
                        assemblies.Add(assembly);
                        foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                        {
                            try { pending.Push(Assembly.Load(reference)); }
                            catch (FileNotFoundException) { }
                        }
                    }
                    _types = assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToArray();
                }
                return _types;
            }
        }

        /// <summary>
        /// Starts the activity an intent names (its component type). An intent with no component leaves the app:
        /// it is printed, as the system would hand it to another app.
        /// </summary>
        internal void StartActivity(Context from, Intent intent, int requestCode)
        {
            Type type = intent.ComponentType ?? AppTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && intent.Action != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            if (type == null)
            {
                Print("intent: " + intent);
                return;
            }
            new Handler(Looper.MainLooper).Post(() => Launch(from as Activity, type, intent, requestCode));
        }

        private void Launch(Activity caller, Type type, Intent intent, int requestCode)
        {
            Activity below = CurrentActivity;
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                Activity existing = Activities.LastOrDefault(a => a.GetType() == type);
                if (existing != null)
                {
                    foreach (Activity above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                        Destroy(above);
                    existing.Intent = intent;
                    existing.PerformNewIntent(intent);
                    Show(existing, restart: existing != below);
                    return;
                }
            }
            var activity = (Activity)CreateComponent(type);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            if (InBackground)
            {
                InBackground = false;
                below = null;
            }
            if (below != null)
                below.PerformPause();
            lock (_activities)
                _activities.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
                return;
            activity.PerformStart();
            activity.PerformPostCreate(null);
            activity.PerformResume();
            if (below != null && !below.IsFinishing)
                below.PerformStop();
        }

        private void Show(Activity activity, bool restart)
        {
            if (restart)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            activity.PerformResume();
        }

        private void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            lock (_activities)
                _activities.Remove(activity);
        }

        /// <summary>Finishes an activity: it is destroyed, and the one below comes back with the result it set.</summary>
        internal void FinishActivity(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                bool wasTop = CurrentActivity == activity;
                activity.IsFinishing = false;
                Destroy(activity);
                Activity top = CurrentActivity;
                if (top == null || !wasTop)
                    return;
                if (activity.RequestCode >= 0 && activity.Caller == top)
                    top.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                Show(top, restart: true);
            });
        }

        /// <summary>The back key, on the main looper: the top activity's OnBackPressed (nothing while the task is in the background). False when no activity is left.</summary>
        public bool Back()
        {
            Activity top = CurrentActivity;
            if (top == null)
                return false;
            if (!InBackground)
                Run(() => top.OnBackPressed());
            WaitIdle();
            return true;
        }

        /// <summary>The task goes behind the launcher: the top activity pauses and stops (it stays on the stack) and the application hears its UI is hidden.</summary>
        internal bool MoveTaskToBack(Activity activity, bool nonRoot)
        {
            if (!nonRoot && Activities.FirstOrDefault() != activity)
                return false;
            if (InBackground)
                return true;
            InBackground = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                Activity top = CurrentActivity;
                top.PerformPause();
                top.PerformStop();
                Application.OnTrimMemory(TrimMemory.UiHidden);
                Print("task moved to back: the launcher shows");
            });
            return true;
        }

        /// <summary>The user opens the app again from the launcher: its top activity restarts.</summary>
        public void BringTaskToFront()
        {
            Run(() =>
            {
                if (!InBackground)
                    return;
                InBackground = false;
                Show(CurrentActivity, restart: true);
            });
            WaitIdle();
        }

        /// <summary>The app's service an intent names (its component type, else the one whose filter holds the action), created once.</summary>
        internal Service GetService(Intent intent)
        {
            Type type = intent.ComponentType ?? AppTypes.FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && intent.Action != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            if (type == null)
                return null;
            lock (_services)
            {
                Service service;
                if (!_services.TryGetValue(type, out service))
                {
                    service = (Service)CreateComponent(type);
                    _services[type] = service;
                    Run(service.OnCreate);
                }
                return service;
            }
        }

        internal ComponentName StartService(Intent intent)
        {
            Service service = GetService(intent);
            if (service == null)
                return null;
            new Handler(Looper.MainLooper).Post(() => service.OnStartCommand(intent, 0, 1));
            return new ComponentName(service.PackageName, service.GetType().FullName);
        }

        internal void StopService(Service service)
        {
            lock (_services)
            {
                if (!_services.Remove(service.GetType()))
                    return;
            }
            new Handler(Looper.MainLooper).Post(service.OnDestroy);
        }

        /// <summary>Creates each of the app's enabled [BroadcastReceiver]s whose [IntentFilter] holds the action, on the main looper.</summary>
        internal void DeliverToManifestReceivers(Intent intent)
        {
            foreach (Type type in AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
            {
                new Handler(Looper.MainLooper).Post(() => ((BroadcastReceiver)CreateComponent(type)).OnReceive(Application, intent));
            }
        }
    }
}
