using System.IO;

namespace SmartApp.Core.Services.Repository
{
    /// <summary>
    /// A repository kept as one JSON file in the app's data folder: read when it is created, written on each commit.
    /// </summary>
    public class JsonFileRepository<TEntity> : FileRepositoryBase<TEntity>
        where TEntity : class
    {
        public JsonFileRepository(string repositoryBasePath, string repositoryFileName)
            : base(repositoryBasePath, repositoryFileName)
        {
            this.Load();
        }

        private string FilePath => Path.Combine(this.RepositoryBasePath, this.RepositoryFileName);

        public override void Load()
        {
            this.SetRepositoryFromJson(File.Exists(this.FilePath) ? File.ReadAllText(this.FilePath) : null);
        }

        public override void Save()
        {
            Directory.CreateDirectory(this.RepositoryBasePath);
            File.WriteAllText(this.FilePath, this.GetRepositoryAsJson());
        }
    }
}
