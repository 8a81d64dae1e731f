/*
 * Places the library path in the Personal special folder, looked up anew on each read.
 */
using System;
using Android.Content;

namespace Persistence.Droid
{
    public class FileSystemAdapter : CyveZo.App.Persistence.CoreFileSystemAdapter, CyveZo.App.Persistence.IFileSystemAdapter
    {
        public override string LibraryPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }
}
