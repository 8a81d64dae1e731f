// Stand-in for MvvmCross's JsonLocalization plugin: a builder that loads flat JSON text files ({"key": "text"})
// under a root folder, one per type, into the text provider it hands out. When created it loads its default texts
// (LoadResources with an empty folder, which a derived builder may turn into another folder); a language loaded
// later replaces the texts it names.
using System.Collections.Generic;
using MvvmCross.Localization;

namespace MvvmCross.Plugin.JsonLocalization
{
    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }

        void LoadResources(string whichLocalizationFolder);
    }

    public interface IMvxJsonDictionaryTextLoader
    {
        void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);
    }

    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        protected readonly IMvxJsonDictionaryTextLoader _textLoader;
        protected readonly string _generalNamespaceKey;
        private readonly string rootFolderForResources;
        private readonly MvxJsonDictionaryTextProvider provider = new MvxJsonDictionaryTextProvider();

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
        {
            _generalNamespaceKey = generalNamespaceKey;
            this.rootFolderForResources = rootFolderForResources;
            _textLoader = provider;
            LoadResources(string.Empty);
        }

        public IMvxTextProvider TextProvider => provider;

        // Type key -> file name (without .json) of the texts of that type.
        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public virtual void LoadResources(string whichLocalizationFolder)
        {
            foreach (var resourceFile in ResourceFiles)
            {
                _textLoader.LoadJsonFromResource(_generalNamespaceKey, resourceFile.Key, GetResourceFilePath(whichLocalizationFolder, resourceFile.Value));
            }
        }

        // <root>/<folder>/<file>.json, or <root>/<file>.json when no folder is given.
        protected string GetResourceFilePath(string whichLocalizationFolder, string whichFile)
        {
            var folder = string.IsNullOrEmpty(whichLocalizationFolder) ? rootFolderForResources : $"{rootFolderForResources}/{whichLocalizationFolder}";
            return $"{folder}/{whichFile}.json";
        }
    }
}
