// Stand-in for Xamarin.Forms' ResourceDictionary: values by key (x:Key, or an implicit style under its target type's
// full name), with merged dictionaries read after its own entries.
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public int Count => entries.Count;

        public IEnumerable<string> Keys => entries.Keys;

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => entries[key] = value;
        }

        public void Add(string key, object value) => entries.Add(key, value);

        /// <summary>An implicit style: kept under its target type's full name.</summary>
        public void Add(Style implicitStyle) => entries[implicitStyle.TargetType.FullName] = implicitStyle;

        public bool Remove(string key) => entries.Remove(key);

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (entries.TryGetValue(key, out value))
            {
                return true;
            }
            // Read first to last here; Forms searches merged dictionaries from the last, so the
            // later one wins for a shared key.
            foreach (var merged in MergedDictionaries)
            {
                if (merged.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
