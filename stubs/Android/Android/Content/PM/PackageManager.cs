// Stands in for Mono.Android's Android.Content.PM: the running app's package (its label and version from the
// app assembly), every permission granted, and the launch intent of the app's MainLauncher activity.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        private readonly Context _context;

        public PackageManager(Context context)
        {
            _context = context;
        }

        private static Assembly App
        {
            get { return ActivityThread.Current != null ? ActivityThread.Current.AppAssembly : Assembly.GetEntryAssembly(); }
        }

        public Permission CheckPermission(string permName, string packageName)
        {
            // Both arguments are ignored and every permission is granted, while Android answers
            // from the manifest and runtime grants.
            return Permission.Granted;
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package name gives an info here, where Android throws NameNotFoundException for
            // an unknown package.
            return new ApplicationInfo(packageName);
        }

        /// <summary>The [Application] or MainLauncher activity's Label, else the app assembly's title or name.</summary>
        public string GetApplicationLabel(ApplicationInfo info)
        {
            string label = null;
            if (ActivityThread.Current != null)
            {
                label = ActivityThread.Current.AppTypes.Select(t => t.GetCustomAttribute<ApplicationAttribute>()?.Label).FirstOrDefault(l => l != null)
                    ?? ActivityThread.Current.AppTypes.Select(t => t.GetCustomAttribute<ActivityAttribute>()).Where(a => a != null && a.MainLauncher).Select(a => a.Label).FirstOrDefault();
            }
            return label ?? App?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? App?.GetName().Name;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            Version version = App?.GetName().Version ?? new Version(1, 0);
            string name = App?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? version.ToString(3);
            // Android reads the version code from the manifest, but here it is derived from the
            // assembly version: 2.3.4 gives 20000 + 300 + 4 = 20304, and a missing build part (-1)
            // counts as 0.
            return new PackageInfo { PackageName = packageName, VersionName = name, VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(version.Build, 0) };
        }

        /// <summary>An intent for the app's MainLauncher activity.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            Type launcher = ActivityThread.Current?.AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            // packageName is ignored, and no NewTask flag is set, where Android sets one on this
            // intent.
            return launcher == null ? null : new Intent(_context, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public ApplicationInfo(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; }

        public string LoadLabel(PackageManager pm)
        {
            return pm.GetApplicationLabel(this);
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
        KeyboardHidden = 32,
        Keyboard = 16,
        Locale = 4,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }
}
