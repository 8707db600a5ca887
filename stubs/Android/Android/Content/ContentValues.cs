// Stands in for Mono.Android's Android.Content.ContentValues: column values by name, each kept with its own type
// (SQLiteDatabase binds them as such: bool as 1/0, whole numbers as integers, float/double as reals).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Content
{
    public sealed class ContentValues : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ContentValues()
        {
        }

        public void Put(string key, bool value)
        {
            _values[key] = value;
        }

        public void Put(string key, sbyte value)
        {
            _values[key] = value;
        }

        public void Put(string key, byte[] value)
        {
            _values[key] = value;
        }

        public void Put(string key, short value)
        {
            _values[key] = value;
        }

        public void Put(string key, int value)
        {
            _values[key] = value;
        }

        public void Put(string key, long value)
        {
            _values[key] = value;
        }

        public void Put(string key, float value)
        {
            _values[key] = value;
        }

        public void Put(string key, double value)
        {
            _values[key] = value;
        }

        public void Put(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>The stored value as it was put (null when absent).</summary>
        internal object Get(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public string GetAsString(string key)
        {
            object value = Get(key);
            if (value is bool)
                return (bool)value ? "true" : "false";
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A number is true when not 0; text is true when it is "true" (any case) or "1".</summary>
        public bool GetAsBoolean(string key)
        {
            object value = Get(key);
            var text = value as string;
            if (text != null)
                return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1";
            // Any nonzero number counts as true here, so 0.5 gives true. Android takes the
            // number's int value, so 0.5 gives false there.
            return value != null && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        public sbyte GetAsByte(string key)
        {
            return Convert.ToSByte(Get(key), CultureInfo.InvariantCulture);
        }

        public byte[] GetAsByteArray(string key)
        {
            return Get(key) as byte[];
        }

        public short GetAsShort(string key)
        {
            return Convert.ToInt16(Get(key), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An absent key gives 0 here, and text that is not a number throws. Android's getter
        /// returns null in both cases, and the other number getters behave the same way.
        /// </summary>
        public int GetAsInteger(string key)
        {
            return Convert.ToInt32(Get(key), CultureInfo.InvariantCulture);
        }

        public long GetAsLong(string key)
        {
            return Convert.ToInt64(Get(key), CultureInfo.InvariantCulture);
        }

        public float GetAsFloat(string key)
        {
            return Convert.ToSingle(Get(key), CultureInfo.InvariantCulture);
        }

        public double GetAsDouble(string key)
        {
            return Convert.ToDouble(Get(key), CultureInfo.InvariantCulture);
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(_values.Keys);
        }

        public void Remove(string key)
        {
            _values.Remove(key);
        }

        public int Size()
        {
            return _values.Count;
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
