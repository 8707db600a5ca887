// Stands in for the view side of Mono.Android's Android.Content.Res.Resources: the screen's metrics and
// configuration, colours, dimensions, drawables and other values of the values/ files, and "@kind/name" references.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public partial class Resources
    {
        private readonly DisplayMetrics _displayMetrics = new DisplayMetrics();
        private readonly Configuration _configuration = new Configuration();

        public virtual DisplayMetrics DisplayMetrics
        {
            get { return _displayMetrics; }
        }

        public virtual Configuration Configuration
        {
            get { return _configuration; }
        }

        public AssetManager Assets
        {
            get { return AssetManager.Instance; }
        }

        public Color GetColor(int id)
        {
            return ParseColor(Value(id).Value.Trim(), this);
        }

        public Color GetColor(int id, Theme theme)
        {
            // The theme is ignored, so colours that depend on theme attributes are not resolved as
            // on Android.
            return GetColor(id);
        }

        public float GetDimension(int id)
        {
            float pixels;
            if (!TypedValue.TryParseDimension(Resolve(Value(id).Value.Trim()), DisplayMetrics, out pixels))
                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is no dimension");
            return pixels;
        }

        public int GetDimensionPixelSize(int id)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 0.4 gives 0, while Android
            // rounds halves away from zero (3) and gives at least 1 pixel for any non-zero size.
            return (int)Math.Round(GetDimension(id));
        }

        public int GetDimensionPixelOffset(int id)
        {
            return (int)GetDimension(id);
        }

        public int GetInteger(int id)
        {
            return int.Parse(Resolve(Value(id).Value.Trim()), CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int id)
        {
            return bool.Parse(Resolve(Value(id).Value.Trim()));
        }

        public string GetText(int id)
        {
            return GetString(id);
        }

        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] formatArgs)
        {
            XElement plurals = Value(id);
            // Android picks the quantity by the locale's plural rules, where English 0 maps to
            // "other". This code always maps 0 to "zero" and 1 to "one", and falls back to "other"
            // when that item is missing.
            string key = quantity == 1 ? "one" : quantity == 0 ? "zero" : "other";
            XElement item = plurals.Elements("item").FirstOrDefault(i => (string)i.Attribute("quantity") == key)
                ?? plurals.Elements("item").FirstOrDefault(i => (string)i.Attribute("quantity") == "other");
            return Format(item == null ? "" : item.Value.Trim(), formatArgs);
        }

        public int[] GetIntArray(int id)
        {
            return Value(id).Elements("item").Select(i => int.Parse(Resolve(i.Value.Trim()), CultureInfo.InvariantCulture)).ToArray();
        }

        public Drawable GetDrawable(int id)
        {
            return Drawable.Load(this, id);
        }

        public Drawable GetDrawable(int id, Theme theme)
        {
            return Drawable.Load(this, id);
        }

        public string GetResourceEntryName(int resid)
        {
            Entry entry = Find(resid);
            if (entry == null)
                throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            return entry.Name;
        }

        public string GetResourceName(int resid)
        {
            Entry entry = Find(resid);
            if (entry == null)
                throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            return entry.Assembly.GetName().Name.ToLowerInvariant() + ":" + entry.Kind.ToLowerInvariant() + "/" + entry.Name;
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored and name is taken whole, while Android also accepts a full
            // "package:type/name" there.
            return FindId(KindOfFolder(defType), name);
        }

        /// <summary>The id an "@kind/name" or "@+id/name" reference names (framework "@android:" ones included where known), else 0.</summary>
        public static int FindReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || (reference[0] != '@' && reference[0] != '?'))
                return 0;
            string text = reference.Substring(1).TrimStart('+');
            bool framework = text.StartsWith("android:");
            if (framework)
                text = text.Substring("android:".Length);
            int slash = text.IndexOf('/');
            if (slash < 0)
                return 0;
            string kind = KindOfFolder(text.Substring(0, slash));
            string name = text.Substring(slash + 1);
            if (framework)
                return Android.Resource.Find(kind, name);
            return FindId(kind, name);
        }

        /// <summary>The C# kind (the nested class of Resource) of a resource type as XML references write it ("string", "dimen", "anim").</summary>
        internal static string KindOfFolder(string type)
        {
            switch (type)
            {
                case "anim": return "Animation";
                case "attr": return "Attribute";
                case "dimen": return "Dimension";
                case "bool": return "Boolean";
                case "string-array":
                case "array": return "Array";
                default: return type.Length == 0 ? type : char.ToUpperInvariant(type[0]) + type.Substring(1);
            }
        }

        /// <summary>A value that may be a reference to another value ("@dimen/x", "@string/y") followed to its text.</summary>
        internal string Resolve(string value)
        {
            for (int depth = 0; depth < 10 && value != null && value.StartsWith("@") && !value.StartsWith("@+"); depth++)
            {
                int id = FindReference(value);
                if (id == 0)
                    return value;
                Entry entry = Find(id);
                if (entry == null || s_folders.ContainsKey(entry.Kind))
                    return value;
                value = entry.Kind == "String" ? GetString(id) : Value(id).Value.Trim();
            }
            return value;
        }

        /// <summary>A colour as written in XML: "#rgb" forms, a colour name, "@color/x" or "@android:color/x".</summary>
        internal static Color ParseColor(string text, Resources resources)
        {
            if (text.StartsWith("@android:color/"))
                return Android.Resource.FrameworkColor(text.Substring("@android:color/".Length));
            if (text.StartsWith("@"))
            {
                int id = FindReference(text);
                if (id == 0)
                    throw new NotFoundException("No colour " + text);
                return resources.GetColor(id);
            }
            return Color.ParseColor(text);
        }

        public sealed class Theme : Java.Lang.Object
        {
        }
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed defaults, while Android fills the configuration from the device.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public float FontScale { get; set; } = 1f;
        public int ScreenWidthDp { get; set; } = 540;
        public int ScreenHeightDp { get; set; } = 960;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}
