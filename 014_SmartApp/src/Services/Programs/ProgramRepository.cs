using SmartApp.Core.Services.Repository;

namespace SmartApp.Core.Services.Programs
{
    /// <summary>
    /// The programs of the live, demo and phone streaming sound processors, each kept in a file of the app's data folder.
    /// </summary>
    public class ProgramRepository : ProgramRepositoryBase
    {
        public ProgramRepository(string repositoryBasePath)
            : base(new JsonFileRepository<Program>(repositoryBasePath, "Programs.json"),
                   new JsonFileRepository<Program>(repositoryBasePath, "DemoPrograms.json"),
                   new JsonFileRepository<Program>(repositoryBasePath, "PhoneStreamingPrograms.json"))
        {
        }
    }
}
