// Stands in for Mono.Android's Android.Content.Res.TypedArray: the values of a styleable's attributes as one
// layout element sets them (Context.ObtainStyledAttributes), read as dimensions, colours, strings and so on.
using System;
using System.Globalization;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    public class TypedArray : Java.Lang.Object
    {
        private readonly Resources _resources;
        private readonly string[] _values;

        /// <summary>The value of each attribute of attrs (an array of attribute ids) in the attribute set, or null.</summary>
        internal TypedArray(Resources resources, IAttributeSet set, int[] attrs)
        {
            // Only attributes written on the element itself are read, by bare name with no
            // namespace. Android also fills values from the style, the theme and default
            // attributes.
            _resources = resources;
            _values = new string[attrs == null ? 0 : attrs.Length];
            if (set == null)
                return;
            for (int i = 0; i < _values.Length; i++)
            {
                Resources.Entry entry = Resources.Find(attrs[i]);
                if (entry != null)
                    _values[i] = set.GetAttributeValue(null, entry.Name);
            }
        }

        public int Length()
        {
            return _values.Length;
        }

        public int IndexCount
        {
            get
            {
                int count = 0;
                foreach (string value in _values)
                {
                    if (value != null)
                        count++;
                }
                return count;
            }
        }

        public bool HasValue(int index)
        {
            return Value(index) != null;
        }

        public float GetDimension(int index, float defValue)
        {
            float pixels;
            string value = Value(index);
            return value != null && TypedValue.TryParseDimension(_resources.Resolve(value), _resources.DisplayMetrics, out pixels) ? pixels : defValue;
        }

        public int GetDimensionPixelSize(int index, int defValue)
        {
            // Rounding here follows Math.Round, halves to even, unlike Android's
            // round-away-from-zero with at least 1 pixel for a non-zero size.
            return HasValue(index) ? (int)Math.Round(GetDimension(index, defValue)) : defValue;
        }

        public int GetDimensionPixelOffset(int index, int defValue)
        {
            return HasValue(index) ? (int)GetDimension(index, defValue) : defValue;
        }

        public Android.Graphics.Color GetColor(int index, int defValue)
        {
            string value = Value(index);
            return value == null ? new Android.Graphics.Color(defValue) : Resources.ParseColor(value, _resources);
        }

        public string GetString(int index)
        {
            string value = Value(index);
            return value == null ? null : _resources.Resolve(value);
        }

        public string GetText(int index)
        {
            return GetString(index);
        }

        public bool GetBoolean(int index, bool defValue)
        {
            bool result;
            return bool.TryParse(GetString(index), out result) ? result : defValue;
        }

        public int GetInt(int index, int defValue)
        {
            int result;
            return int.TryParse(GetString(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defValue;
        }

        public int GetInteger(int index, int defValue)
        {
            return GetInt(index, defValue);
        }

        public float GetFloat(int index, float defValue)
        {
            float result;
            return float.TryParse(GetString(index), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defValue;
        }

        public int GetResourceId(int index, int defValue)
        {
            int id = Resources.FindReference(Value(index));
            return id == 0 ? defValue : id;
        }

        /// <summary>
        /// This does nothing and the array stays readable, while Android returns it to a pool and
        /// throws on later reads.
        /// </summary>
        public void Recycle()
        {
        }

        private string Value(int index)
        {
            // An index out of range gives null and so the default value, where Android throws.
            return index >= 0 && index < _values.Length ? _values[index] : null;
        }
    }

    /// <summary>The files under assets/ beside the program (each project's Assets/ folder is copied there).</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private AssetManager()
        {
        }

        private static string Root
        {
            get { return System.IO.Path.Combine(Resources.BaseFolder, "assets"); }
        }

        public System.IO.Stream Open(string fileName)
        {
            string path = System.IO.Path.Combine(Root, fileName);
            if (!System.IO.File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return System.IO.File.OpenRead(path);
        }

        public string[] List(string path)
        {
            string dir = System.IO.Path.Combine(Root, path ?? "");
            if (!System.IO.Directory.Exists(dir))
                return new string[0];
            return System.Array.ConvertAll(System.IO.Directory.GetFileSystemEntries(dir), System.IO.Path.GetFileName);
        }
    }
}
