/*
 * Holds the current longitude, latitude and accuracy, and whether location services are on. It
 * registers, unregisters and syncs locations, and asks for location updates and the current
 * location.
 */
using System.Threading.Tasks;

namespace SmartApp.Core.Services.Locations
{
    public interface ILocationManagerService
    {
        double CurrentLongitude { get; set; }

        double CurrentLatitude { get; set; }

        double CurrentAccuracy { get; set; }

        bool IsLocationServiceEnabled { get; }
        void SyncLocations();
        void RegisterLocation(Location location);
        void UnRegisterLocation(Location location);
        Task RequestLocationUpdates();
        Task RequestCurrentLocation();
    }
}
