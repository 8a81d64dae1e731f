// Stand-in for Xamarin.Essentials' SecureStorage: one store of strings for the life of the process.
// Setting a key to null removes it.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                values.TryRemove(key, out _);
            }
            else
            {
                values[key] = value;
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            values.Clear();
        }
    }
}
