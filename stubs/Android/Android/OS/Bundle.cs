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
