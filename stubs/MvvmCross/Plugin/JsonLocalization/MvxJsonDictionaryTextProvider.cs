// Stand-in for MvvmCross's JSON dictionary text provider: texts read from flat JSON objects opened through the
// resource loader (IMvxResourceLoader from Mvx.IoCProvider, else files under the app's base directory).
// Loading a file again (another language) replaces the texts it names.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using MvvmCross.Localization;
using MvvmCross.Plugin.ResourceLoader;

namespace MvvmCross.Plugin.JsonLocalization
{
    internal sealed class MvxJsonDictionaryTextProvider : IMvxTextProvider, IMvxJsonDictionaryTextLoader
    {
        private readonly ConcurrentDictionary<(string, string, string), string> texts = new ConcurrentDictionary<(string, string, string), string>();

        public string GetText(string namespaceKey, string typeKey, string name)
        {
            return texts.TryGetValue((namespaceKey, typeKey, name), out var text) ? text : null;
        }

        public void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
        {
            if (!Mvx.IoCProvider.TryResolve<IMvxResourceLoader>(out var loader))
            {
                loader = new MvxFileResourceLoader();
            }
            using var stream = loader.Open(resourcePath);
            foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, string>>(stream))
            {
                texts[(namespaceKey, typeKey, entry.Key)] = entry.Value;
            }
        }
    }
}
