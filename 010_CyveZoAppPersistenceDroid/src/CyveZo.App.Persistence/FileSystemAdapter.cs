namespace CyveZo.App.Persistence
{
    /// <summary>
    /// Where the platform keeps the app's files.
    /// </summary>
    public interface IFileSystemAdapter
    {
        string LibraryPath { get; }
    }

    public abstract class CoreFileSystemAdapter
    {
        public abstract string LibraryPath { get; }
    }
}
