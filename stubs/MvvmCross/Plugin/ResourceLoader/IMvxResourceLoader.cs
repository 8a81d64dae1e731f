// Stand-in for MvvmCross's ResourceLoader plugin: opens an app resource by its path (on Android, from the assets);
// without one registered, files relative to the app's base directory.
using System;
using System.IO;

namespace MvvmCross.Plugin.ResourceLoader
{
    public interface IMvxResourceLoader
    {
        Stream Open(string resourcePath);
    }

    internal sealed class MvxFileResourceLoader : IMvxResourceLoader
    {
        public Stream Open(string resourcePath) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, resourcePath));
    }
}
