// Stands in for Mono.Android's Android.Content.Intent: an action, the activity or service type it names, flags,
// categories, a MIME type and its extras. An intent with no component type that the app does not take leaves
// the app (share, e-mail, browser): the host prints it with ToString.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Bundle _extras = new Bundle();
        private readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored and only the type is kept, while Android builds the component
        /// from the context's package name and the class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            ComponentType = other.ComponentType;
            Flags = other.Flags;
            Type = other.Type;
            _categories.AddRange(other._categories);
            _extras.PutAll(other._extras);
        }

        public string Action { get; set; }

        /// <summary>The URI the intent acts on, or null.</summary>
        public Android.Net.Uri Data { get; set; }

        /// <summary>The activity or service class the intent names (its component), or null.</summary>
        public Type ComponentType { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The MIME type.</summary>
        public string Type { get; set; }

        /// <summary>
        /// This is the live list and is never null, while Android gives null when no category was
        /// added; AddCategory also keeps duplicates, which Android's category set collapses into
        /// one.
        /// </summary>
        public ICollection<string> Categories
        {
            get { return _categories; }
        }

        /// <summary>The extras, or null when none was put (as on Android).</summary>
        public Bundle Extras
        {
            get { return _extras.IsEmpty ? null : _extras; }
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            // Only a ComponentName made from a context and a type carries a Type, so one made from
            // package and class names clears the component here, where Android would keep it.
            ComponentType = component == null ? null : component.Type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            // The title is put even when null, so HasExtra(ExtraTitle) is then true, while Android
            // leaves the title extra out for a null title.
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public bool HasExtra(string name) { return _extras.ContainsKey(name); }

        public Intent PutExtra(string name, string value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { _extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { _extras.Put(name, value); return this; }

        public Intent PutExtras(Bundle extras)
        {
            _extras.PutAll(extras);
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            _extras.Put(name, value);
            return this;
        }

        public string GetStringExtra(string name) { return _extras.Get(name) as string; }
        public string[] GetStringArrayExtra(string name) { return _extras.Get(name) as string[]; }
        public bool GetBooleanExtra(string name, bool defaultValue) { return _extras.Get(name) is bool value ? value : defaultValue; }
        public int GetIntExtra(string name, int defaultValue) { return _extras.Get(name) is int value ? value : defaultValue; }
        public long GetLongExtra(string name, long defaultValue) { return _extras.Get(name) is long value ? value : defaultValue; }
        public double GetDoubleExtra(string name, double defaultValue) { return _extras.Get(name) is double value ? value : defaultValue; }
        public Java.Lang.Object GetParcelableExtra(string name) { return _extras.Get(name) as Java.Lang.Object; }
        public Bundle GetBundleExtra(string name) { return _extras.Get(name) as Bundle; }

        /// <summary>One line: the action, type, component, categories and each extra (arrays and lists joined).</summary>
        public override string ToString()
        {
            // The line format is this stub's own: Android's ToString gives "Intent { act=... }"
            // and shows extras only as "(has extras)".
            var parts = new List<string> { Action ?? "(no action)" };
            if (Data != null)
                parts.Add("data=" + Data);
            if (Type != null)
                parts.Add("type=" + Type);
            if (ComponentType != null)
                parts.Add("component=" + ComponentType.FullName);
            if (_categories.Count > 0)
                parts.Add("categories=" + string.Join(",", _categories));
            foreach (string key in _extras.KeySet())
                parts.Add(key + "=" + Show(_extras.Get(key)));
            return string.Join(" ", parts);
        }

        private static string Show(object value)
        {
            if (value is string)
                return (string)value;
            if (value is System.Collections.IEnumerable items)
                return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }

        /// <summary>The class name, shortened to ".Name" when it lies in the package.</summary>
        public string ShortClassName
        {
            get { return ClassName.StartsWith(PackageName + ".", StringComparison.Ordinal) ? ClassName.Substring(PackageName.Length) : ClassName; }
        }
    }

    /// <summary>No activity takes the intent.</summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        None = 0,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
        ClearTask = 0x00008000,
        GrantReadUriPermission = 0x00000001,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4,
    }

    public enum TrimMemory
    {
        RunningModerate = 5,
        RunningLow = 10,
        RunningCritical = 15,
        UiHidden = 20,
        Background = 40,
        Moderate = 60,
        Complete = 80,
    }
}
