// Stands in for Mono.Android's Android.Content.ISharedPreferences: typed values by key, kept as JSON in the
// app's shared_prefs/ folder; an editor's changes land on Commit or Apply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        public SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        public IDictionary<string, object> All
        {
            get { lock (_values) { var all = new Dictionary<string, object>(); foreach (var pair in _values) all[pair.Key] = pair.Value.ToString(); return all; } }
        }

        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }

        private T Get<T>(string key, T defValue, Func<JsonElement, T> read)
        {
            lock (_values)
            {
                JsonElement value;
                return _values.TryGetValue(key, out value) && value.ValueKind != JsonValueKind.Null ? read(value) : defValue;
            }
        }

        public string GetString(string key, string defValue) { return Get(key, defValue, v => v.GetString()); }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue, v => v.GetBoolean()); }
        public int GetInt(string key, int defValue) { return Get(key, defValue, v => v.GetInt32()); }
        public long GetLong(string key, long defValue) { return Get(key, defValue, v => v.GetInt64()); }
        public float GetFloat(string key, float defValue) { return Get(key, defValue, v => v.GetSingle()); }

        public ISharedPreferencesEditor Edit() { return new Editor(this); }

        private void Save(Dictionary<string, object> changes, bool clear)
        {
            lock (_values)
            {
                if (clear)
                    _values.Clear();
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        _values.Remove(change.Key);
                    else
                        _values[change.Key] = JsonSerializer.SerializeToElement(change.Value);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private bool _clear;

            public Editor(SharedPreferences owner) { _owner = owner; }

            private ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
            public ISharedPreferencesEditor PutLong(string key, long value) { return Put(key, value); }
            public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }
            public ISharedPreferencesEditor Remove(string key) { return Put(key, null); }
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public bool Commit() { _owner.Save(_changes, _clear); return true; }
            public void Apply() { Commit(); }
        }
    }
}
