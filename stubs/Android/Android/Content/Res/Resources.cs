// Stands in for Mono.Android's Android.Content.Res.Resources: resource ids as the generated Resource classes of
// the loaded assemblies declare them (each Android project's Resource.designer.cs), and the files and values
// of each project's Resources/ folder, which its build copies to res/<assembly name>/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<int, Entry> s_byId = new Dictionary<int, Entry>();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<string, Dictionary<string, XElement>> s_values = new Dictionary<string, Dictionary<string, XElement>>();
        private static readonly Dictionary<string, string> s_folders = new Dictionary<string, string>
        {
            { "Layout", "layout" }, { "Menu", "menu" }, { "Drawable", "drawable" }, { "Mipmap", "mipmap" },
            { "Animation", "anim" }, { "Animator", "animator" }, { "Raw", "raw" }, { "Xml", "xml" },
        };

        private static Resources s_instance;

        /// <summary>The one set of resources of this process: every loaded assembly's, ids told apart by their package byte.</summary>
        public static Resources System
        {
            get { return s_instance ?? (s_instance = new Resources()); }
        }

        /// <summary>The folder beside the program that holds res/ and assets/.</summary>
        public static string BaseFolder { get; set; } = AppContext.BaseDirectory;

        /// <summary>A resource id with the assembly whose Resource class declares it, its kind (the nested class) and its name.</summary>
        public sealed class Entry
        {
            public Entry(Assembly assembly, string kind, string name, int id)
            {
                Assembly = assembly;
                Kind = kind;
                Name = name;
                Id = id;
            }

            public Assembly Assembly { get; }
            public string Kind { get; }
            public string Name { get; }
            public int Id { get; }

            /// <summary>res/&lt;assembly name&gt;/ beside the program.</summary>
            public string Folder
            {
                get { return Path.Combine(BaseFolder, "res", Assembly.GetName().Name); }
            }
        }

        /// <summary>The entry of an id, or null when no loaded Resource class declares it.</summary>
        public static Entry Find(int id)
        {
            lock (s_lock)
            {
                Scan();
                Entry entry;
                return s_byId.TryGetValue(id, out entry) ? entry : null;
            }
        }

        /// <summary>The id of a resource by kind and name (a layout's "@+id/name" or "@string/name"), preferring the given assembly's.</summary>
        public static int FindId(string kind, string name, Assembly preferred = null)
        {
            lock (s_lock)
            {
                Scan();
                List<Entry> matches = s_byId.Values.Where(e => e.Kind == kind && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
                Entry match = matches.FirstOrDefault(e => e.Assembly == preferred) ?? matches.FirstOrDefault();
                return match == null ? 0 : match.Id;
            }
        }

        /// <summary>The file of a file-based resource (layout, menu, drawable, anim, raw, xml), or null.</summary>
        public static string FilePath(int id)
        {
            Entry entry = Find(id);
            string folder;
            if (entry == null || !s_folders.TryGetValue(entry.Kind, out folder))
                return null;
            string root = entry.Folder;
            if (!Directory.Exists(root))
                return null;
            foreach (string dir in Directory.GetDirectories(root).Where(d => Path.GetFileName(d) == folder || Path.GetFileName(d).StartsWith(folder + "-")).OrderBy(d => d.Length))
            {
                string file = Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), entry.Name, StringComparison.OrdinalIgnoreCase));
                if (file != null)
                    return file;
            }
            return null;
        }

        /// <summary>The element of a value resource (string, color, dimen, string-array, ...) in the values/ files of its project.</summary>
        public static XElement Value(int id)
        {
            Entry entry = Find(id);
            if (entry == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            Dictionary<string, XElement> values = Values(entry.Folder);
            XElement element;
            if (!values.TryGetValue(entry.Kind + "/" + entry.Name.ToLowerInvariant(), out element))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + entry.Kind + " " + entry.Name + ") has no value");
            return element;
        }

        public string GetString(int id)
        {
            return Unescape(Value(id).Value);
        }

        /// <summary>A string with Java's positional format ("%1$s", "%d") filled from the arguments.</summary>
        public string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            return Format(GetString(id), formatArgs);
        }

        public string[] GetStringArray(int id)
        {
            return Value(id).Elements("item").Select(i => Unescape(i.Value)).ToArray();
        }

        internal static string Format(string format, object[] args)
        {
            int next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfbxXc%])", m =>
            {
                if (m.Groups[2].Value == "%")
                    return "%";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                return index < args.Length ? Convert.ToString(args[index]) : m.Value;
            });
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                text = text.Substring(1, text.Length - 2);
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        private static Dictionary<string, XElement> Values(string folder)
        {
            lock (s_lock)
            {
                Dictionary<string, XElement> values;
                if (s_values.TryGetValue(folder, out values))
                    return values;
                values = new Dictionary<string, XElement>();
                string dir = Path.Combine(folder, "values");
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.GetFiles(dir, "*.xml"))
                    {
                        foreach (XElement element in XDocument.Load(file).Root.Elements())
                        {
                            string kind = KindOf(element);
                            string name = (string)element.Attribute("name");
                            if (kind != null && name != null)
                                values[kind + "/" + name.ToLowerInvariant()] = element;
                        }
                    }
                }
                s_values[folder] = values;
                return values;
            }
        }

        private static string KindOf(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "string": return "String";
                case "color": return "Color";
                case "dimen": return "Dimension";
                case "bool": return "Boolean";
                case "integer": return "Integer";
                case "string-array":
                case "integer-array":
                case "array": return "Array";
                case "style": return "Style";
                case "plurals": return "Plurals";
                case "item": return ((string)element.Attribute("type")) == "id" ? "Id" : null;
                default: return null;
            }
        }

        /// <summary>Reads the Resource class of each loaded assembly not yet read: its nested classes' const ints are the ids.</summary>
        private static void Scan()
        {
            foreach (Assembly assembly in Android.Runtime.AppAssemblies.All)
            {
                if (!s_scanned.Add(assembly) || assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type resource in types.Where(t => t.Name == "Resource" && !t.IsNested))
                {
                    foreach (Type kind in resource.GetNestedTypes())
                    {
                        foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        {
                            int id = (int)field.GetValue(null);
                            if (kind.Name != "Styleable" && !s_byId.ContainsKey(id))
                                s_byId[id] = new Entry(assembly, kind.Name, field.Name, id);
                        }
                    }
                }
            }
        }

        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
