// Stand-in for Android's shared preferences (Mono.Android): one store per name for the life of the process, holding
// typed values; an editor's changes are stored when it is applied or committed.
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    /// <summary>
    /// Keeps preferences in memory, one shared store per name: a getter returns the default for a
    /// missing key and throws for another type, and an editor queues puts and removals, then writes
    /// them in order on Apply or Commit.
    /// </summary>
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    internal sealed class SharedPreferences : ISharedPreferences
    {
        /// <summary>
        /// Stores live only in memory and end with the process, unlike Android, which keeps each
        /// named store in a file on the device.
        /// </summary>
        private static readonly Dictionary<string, SharedPreferences> stores = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static SharedPreferences Named(string name)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(name, out var store))
                {
                    stores[name] = store = new SharedPreferences();
                }
                return store;
            }
        }

        internal static bool Delete(string name)
        {
            lock (stores)
            {
                return stores.Remove(name);
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        /// <summary>A value stored under another type is refused, as Android refuses it (ClassCastException).</summary>
        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var value))
                {
                    return defValue;
                }
                return value is T typed ? typed : throw new System.InvalidCastException($"{key} holds a {value.GetType().Name}, not a {typeof(T).Name}");
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _store;
            private readonly List<(string Key, object Value, bool Remove)> _changes = new List<(string, object, bool)>();

            public Editor(SharedPreferences store)
            {
                _store = store;
            }

            private ISharedPreferencesEditor Put(string key, object value, bool remove = false)
            {
                _changes.Add((key, value, remove));
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Put(key, null, true) : Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null, true);

            public void Apply() => Commit();

            /// <summary>
            /// Always returns true here, while Android's Commit returns false when the write to
            /// storage fails.
            /// </summary>
            public bool Commit()
            {
                lock (_store._values)
                {
                    foreach (var change in _changes)
                    {
                        if (change.Remove)
                        {
                            _store._values.Remove(change.Key);
                        }
                        else
                        {
                            _store._values[change.Key] = change.Value;
                        }
                    }
                }
                _changes.Clear();
                return true;
            }
        }
    }
}
