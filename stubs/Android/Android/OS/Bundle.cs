// Stands in for Mono.Android's Android.OS.IParcelable and Bundle: typed values by key.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>An empty bundle (Android's Bundle.EMPTY).</summary>
        public static Bundle Empty
        {
            // Android's Bundle.EMPTY is one shared, unmodifiable bundle. This stub hands out a
            // new, writable one on each read.
            get { return new Bundle(); }
        }

        public bool IsEmpty
        {
            get { return _values.Count == 0; }
        }

        public ICollection<string> KeySet()
        {
            // This returns a copy of the keys, where Android returns a live view of the bundle's
            // key set.
            return new List<string>(_values.Keys);
        }

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }

        public void PutAll(Bundle other)
        {
            foreach (var pair in other._values)
                _values[pair.Key] = pair.Value;
        }

        public void PutBoolean(string key, bool value)
        {
            _values[key] = value;
        }

        public void PutLong(string key, long value)
        {
            _values[key] = value;
        }

        public void PutStringArray(string key, string[] value)
        {
            _values[key] = value;
        }

        public bool GetBoolean(string key, bool defaultValue = false)
        {
            object value = Get(key);
            return value is bool ? (bool)value : defaultValue;
        }

        public long GetLong(string key, long defaultValue = 0)
        {
            object value = Get(key);
            return value is long ? (long)value : defaultValue;
        }

        public string[] GetStringArray(string key)
        {
            return Get(key) as string[];
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public object Get(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            _values[key] = value;
        }

        public void PutByteArray(string key, byte[] value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        /// <summary>The string, or defaultValue when the key is missing or holds null.</summary>
        public string GetString(string key, string defaultValue)
        {
            return GetString(key) ?? defaultValue;
        }

        public int GetInt(string key)
        {
            object value = Get(key);
            return value is int ? (int)value : 0;
        }

        public byte[] GetByteArray(string key)
        {
            return Get(key) as byte[];
        }
    }
}
