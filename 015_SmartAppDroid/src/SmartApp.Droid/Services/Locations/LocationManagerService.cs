/*
 * Follows the phone's position through Android's GPS and network providers and turns it into entry
 * events for the saved locations. registeredLocations holds the watched locations by id, and
 * locationsInside holds the ids the phone is currently within; both are guarded by the lock on
 * registeredLocations. RequestLocationUpdates checks permission, syncs the locations, seeds the
 * position from the last known fix and subscribes once. Each later fix runs OnLocationChanged,
 * which measures the distance to every location and reports only moves from outside to inside.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.OS;
using MvvmCross;
using Serilog;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Locations;
using Xamarin.Essentials;
using Location = SmartApp.Core.Services.Locations.Location;

namespace SmartApp.View.Droid.Services.Locations
{
    /// <summary>
    /// The phone's position from Android's location manager, and the locations of the programs it watches (geofences of
    /// the location's radius): when the phone comes within one, the connection service activates that location's program.
    /// </summary>
    public class LocationManagerService : Java.Lang.Object, ILocationManagerService, ILocationListener
    {
        /// <summary>
        /// The requested minimum between fixes is 10000 ms, that is 10 s, combined with 10 m of
        /// movement, for each provider.
        /// </summary>
        private const long MinUpdateTimeMs = 10000;
        private const float MinUpdateDistanceMeters = 10;

        private readonly LocationManager locationManager;
        private readonly Dictionary<string, Location> registeredLocations = new Dictionary<string, Location>();
        /// <summary>
        /// An id stays here from entry until a fix puts the phone outside the radius, so staying
        /// inside never repeats the event.
        /// </summary>
        private readonly HashSet<string> locationsInside = new HashSet<string>();
        /// <summary>
        /// Once set, this flag stops repeated calls from subscribing the listener again; it is
        /// never cleared.
        /// </summary>
        private bool requestingUpdates;

        public LocationManagerService(Context context)
        {
            locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
        }

        public double CurrentLongitude { get; set; }

        public double CurrentLatitude { get; set; }

        public double CurrentAccuracy { get; set; }

        /// <summary>
        /// True if either provider is on; with both off, no fixes arrive.
        /// </summary>
        public bool IsLocationServiceEnabled =>
            locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

        /// <summary>Watches the locations of the location repository, and those only.</summary>
        public void SyncLocations()
        {
            var locations = Mvx.IoCProvider.Resolve<ILocationRepository>().Locations;
            lock (registeredLocations)
            {
                // The list is built with ToList first because UnRegisterLocation changes the
                // dictionary. Its nested lock re-enters the same monitor, so it does not deadlock.
                foreach (var gone in registeredLocations.Values.Where(r => locations.All(l => l.Id != r.Id)).ToList())
                {
                    UnRegisterLocation(gone);
                }
                foreach (var location in locations)
                {
                    // An existing entry is replaced, so changed positions or radii take effect.
                    // The inside mark is kept, so a location the phone is already in does not fire
                    // again.
                    RegisterLocation(location);
                }
            }
        }

        public void RegisterLocation(Location location)
        {
            lock (registeredLocations)
            {
                // The entry is keyed by id, so registering the same id twice keeps only the
                // latest.
                registeredLocations[location.Id] = location.Clone();
            }
        }

        public void UnRegisterLocation(Location location)
        {
            lock (registeredLocations)
            {
                registeredLocations.Remove(location.Id);
                // With the inside mark cleared, a location that is registered again reports entry
                // on the next fix within it.
                locationsInside.Remove(location.Id);
            }
        }

        /// <summary>
        /// Starts following the phone's position, once the user has allowed the app to use it (asking is the screens' job),
        /// and watches the locations of the repository.
        /// </summary>
        public async Task RequestLocationUpdates()
        {
            // This only checks the permission and never asks for it. Without the grant, it returns
            // before syncing or subscribing.
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
            {
                Log.Logger.Information("LocationManagerService: no location permission, no location updates");
                return;
            }

            SyncLocations();
            // Gives a position right away from the last known fix, before the first update
            // arrives.
            await RequestCurrentLocation();
            lock (registeredLocations)
            {
                // The check and the set share the lock, so two concurrent calls subscribe only
                // once.
                if (requestingUpdates)
                {
                    return;
                }
                requestingUpdates = true;
            }
            // Subscribing is posted to the main looper because Android delivers the callbacks on
            // the subscribing thread's looper, and the awaiting task may continue on a thread
            // without one.
            new Handler(Looper.MainLooper).Post(() =>
            {
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, MinUpdateTimeMs, MinUpdateDistanceMeters, this);
                locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, MinUpdateTimeMs, MinUpdateDistanceMeters, this);
            });
        }

        public Task RequestCurrentLocation()
        {
            // GPS is preferred, and the network fix is used only when GPS has none. With neither,
            // the current values stay unchanged, which is 0 before any fix.
            var location = locationManager.GetLastKnownLocation(LocationManager.GpsProvider)
                ?? locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
            if (location != null)
            {
                SetCurrentLocation(location);
            }
            return Task.CompletedTask;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            SetCurrentLocation(location);

            var entered = new List<string>();
            lock (registeredLocations)
            {
                foreach (var registered in registeredLocations.Values)
                {
                    // DistanceBetween writes the distance in meters into the first element.
                    var distance = new float[1];
                    Android.Locations.Location.DistanceBetween(location.Latitude, location.Longitude, registered.Latitude, registered.Longitude, distance);
                    // A point exactly on the radius counts as inside: with radius 100, a distance
                    // of 100 is inside and 100.5 is outside.
                    if (distance[0] > registered.Radius)
                    {
                        locationsInside.Remove(registered.Id);
                    }
                    else if (locationsInside.Add(registered.Id))
                    {
                        // Reached only when Add succeeds, that is on the first fix inside since
                        // the phone was last outside.
                        entered.Add(registered.Id);
                    }
                }
            }

            // The connection service is called after the lock is released, so its handling cannot
            // hold up the location bookkeeping.
            foreach (var locationId in entered)
            {
                Log.Logger.Information($"LocationManagerService: entered location {locationId}");
                Mvx.IoCProvider.Resolve<IConnectionService>().HandleLocationChangeAsync(locationId);
            }
        }

        public void OnProviderDisabled(string provider)
        {
            Log.Logger.Information($"LocationManagerService: provider {provider} disabled");
        }

        public void OnProviderEnabled(string provider)
        {
            Log.Logger.Information($"LocationManagerService: provider {provider} enabled");
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// Accuracy is kept as Android reports it, in meters.
        /// </summary>
        private void SetCurrentLocation(Android.Locations.Location location)
        {
            CurrentLatitude = location.Latitude;
            CurrentLongitude = location.Longitude;
            CurrentAccuracy = location.Accuracy;
        }
    }
}
