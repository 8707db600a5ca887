// Stands in for Mono.Android's Android.Content.Context and ContextWrapper: package name, system services,
// the system-wide broadcast bus (receivers run on the main looper, as on Android), the app's files and
// preferences under the data folder the host gives it, and starting activities and services (ActivityThread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        protected Context()
        {
        }

        protected Context(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public const string UsbService = "usb";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string AccountService = "account";

        private static readonly Dictionary<string, SharedPreferences> s_preferences = new Dictionary<string, SharedPreferences>();

        private static readonly object s_receiversLock = new object();
        private static readonly List<Registration> s_receivers = new List<Registration>();

        /// <summary>The setting ANDROID_PACKAGE_NAME, else the app's (else the entry) assembly's name in lower case.</summary>
        public virtual string PackageName
        {
            get
            {
                string name = System.Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME");
                if (!string.IsNullOrEmpty(name))
                    return name;
                Assembly entry = ActivityThread.Current != null ? ActivityThread.Current.AppAssembly : Assembly.GetEntryAssembly();
                return entry == null ? "app" : entry.GetName().Name.ToLowerInvariant();
            }
        }

        /// <summary>The running app's data folder (ActivityThread), else ANDROID_DATA, else a folder under the temp folder.</summary>
        public static string DataFolder
        {
            get
            {
                if (ActivityThread.Current != null)
                    return ActivityThread.Current.DataFolder;
                string folder = System.Environment.GetEnvironmentVariable("ANDROID_DATA");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "android-data") : folder;
            }
        }

        private static Java.IO.File Folder(params string[] parts)
        {
            string path = Path.Combine(new[] { DataFolder }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual Context ApplicationContext
        {
            get { return Application.Context ?? this; }
        }

        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo
        {
            get { return new Android.Content.PM.ApplicationInfo(PackageName); }
        }

        public virtual Android.Content.PM.PackageManager PackageManager
        {
            get { return new Android.Content.PM.PackageManager(this); }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return new ContentResolver(this); }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return Folder("files"); }
        }

        public virtual Java.IO.File CacheDir
        {
            get { return Folder("cache"); }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return type == null ? Folder("sdcard", "Android", "data", PackageName, "files") : Folder("sdcard", "Android", "data", PackageName, "files", type);
        }

        public virtual Java.IO.File GetDatabasePath(string name)
        {
            return new Java.IO.File(Folder("databases").AbsolutePath, name);
        }

        /// <summary>The names of the files in the app's databases/ folder.</summary>
        public virtual string[] DatabaseList()
        {
            return Directory.GetFiles(Folder("databases").AbsolutePath).Select(Path.GetFileName).ToArray();
        }

        /// <summary>Preferences by name, kept in shared_prefs/&lt;name&gt;.json; one instance per name, as on Android.</summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored in this stub, whereas Android throws a SecurityException for the
            // world-readable and world-writable modes in apps that target Android 7 or later.
            string path = Path.Combine(Folder("shared_prefs").AbsolutePath, name + ".json");
            lock (s_preferences)
            {
                SharedPreferences preferences;
                if (!s_preferences.TryGetValue(path, out preferences))
                    s_preferences[path] = preferences = new SharedPreferences(path);
                return preferences;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityThread.Current.StartActivity(this, intent, -1);
        }

        public virtual void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual ComponentName StartService(Intent service)
        {
            return ActivityThread.Current.StartService(service);
        }

        public virtual bool StopService(Intent service)
        {
            Android.App.Service running = ActivityThread.Current.GetService(service);
            if (running != null)
                ActivityThread.Current.StopService(running);
            return running != null;
        }

        public virtual Android.Content.Res.Resources Resources
        {
            get { return Android.Content.Res.Resources.System; }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case UsbService:
                    return Android.Hardware.Usb.UsbManager.Instance;
                case NotificationService:
                    return NotificationManager.Instance;
                case PowerService:
                    return PowerManager.Instance;
                case AccountService:
                    return Android.Accounts.AccountManager.Get(this);
                default:
                    return GetViewService(name);
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receiversLock)
            {
                s_receivers.Add(new Registration(this, receiver, filter));
            }
            // Always null here, whereas Android returns the current sticky broadcast that matches
            // the filter, such as the battery status.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receiversLock)
            {
                // The receiver is removed whichever context registered it. Android looks only at
                // the registrations made through this context and throws otherwise.
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>To the registered receivers and to the app's [BroadcastReceiver]s whose filter holds the action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            Broadcast(intent);
            if (ActivityThread.Current != null)
                ActivityThread.Current.DeliverToManifestReceivers(intent);
        }

        /// <summary>Forgets the registered receivers and the preferences read so far (a new app starts in this process).</summary>
        internal static void ClearReceivers()
        {
            lock (s_receiversLock)
                s_receivers.Clear();
            lock (s_preferences)
                s_preferences.Clear();
        }

        /// <summary>Delivers an intent to every receiver whose filter holds its action, each on the main looper.</summary>
        internal static void Broadcast(Intent intent)
        {
            List<Registration> targets;
            lock (s_receiversLock)
            {
                targets = s_receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }
            if (targets.Count == 0)
                return;
            var handler = new Handler(Looper.MainLooper);
            foreach (Registration target in targets)
            {
                handler.Post(() => target.Receiver.OnReceive(target.Context, intent));
            }
        }

        private sealed class Registration
        {
            public Registration(Context context, BroadcastReceiver receiver, IntentFilter filter)
            {
                Context = context;
                Receiver = receiver;
                Filter = filter;
            }

            public Context Context { get; }
            public BroadcastReceiver Receiver { get; }
            public IntentFilter Filter { get; }
        }
    }

    public partial class ContextWrapper : Context
    {
        private Context _baseContext;

        public ContextWrapper()
        {
        }

        public ContextWrapper(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The app's plain context under this one (no activity, window or theme of its own), as Android's ContextImpl.</summary>
        public Context BaseContext
        {
            // Android returns null until a base context is attached, whereas here one ContextImpl
            // is created on first use and then kept.
            get { return _baseContext ?? (_baseContext = new ContextImpl()); }
        }
    }

    /// <summary>The app's package context: its files, preferences, resources and services.</summary>
    internal sealed class ContextImpl : Context
    {
    }
}
