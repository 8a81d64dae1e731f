using SmartApp.Core.Services.Repository;

namespace SmartApp.Core.Services.Locations
{
    /// <summary>
    /// The locations of the live and demo programs, each kept in a file of the app's data folder.
    /// </summary>
    public class LocationRepository : LocationRepositoryBase
    {
        public LocationRepository(string repositoryBasePath)
            : base(new JsonFileRepository<Location>(repositoryBasePath, "Locations.json"),
                   new JsonFileRepository<Location>(repositoryBasePath, "DemoLocations.json"))
        {
        }
    }
}
