// Stand-in for Android.Locations (Mono.Android): the phone's location manager, its providers (GPS and network, both on
// unless a test turns one off), the positions it reports (Location) and the listeners it reports them to. The stand-in
// phone has no receiver: a test or host says where the phone is (SetLocation), and the manager reports that position to
// the listeners of the enabled providers on the main looper, as Android does for updates requested from the main thread.
// Requesting updates without ACCESS_FINE_LOCATION or ACCESS_COARSE_LOCATION throws a SecurityException, as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener : IDisposable
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        private const double EarthRadius = 6371008.8;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>Metres: the radius within which the phone is with 68% confidence.</summary>
        public float Accuracy { get; set; }

        public long Time { get; set; }

        public float DistanceTo(Location dest)
        {
            var results = new float[1];
            DistanceBetween(Latitude, Longitude, dest.Latitude, dest.Longitude, results);
            return results[0];
        }

        /// <summary>The distance in metres over the earth's surface (a sphere of the mean radius: Android uses the WGS84 ellipsoid).</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(endLatitude - startLatitude) / 2), 2)
                + Math.Cos(Rad(startLatitude)) * Math.Cos(Rad(endLatitude)) * Math.Pow(Math.Sin(Rad(endLongitude - startLongitude) / 2), 2);
            results[0] = (float)(2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a))));
        }
    }

    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly object _lock = new object();
        private readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool> { [GpsProvider] = true, [NetworkProvider] = true };
        private readonly List<(string Provider, ILocationListener Listener)> _listeners = new List<(string, ILocationListener)>();
        private Location _current;

        internal LocationManager()
        {
        }

        public bool IsProviderEnabled(string provider)
        {
            lock (_lock)
            {
                return _enabled.TryGetValue(provider, out var enabled) && enabled;
            }
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            var context = global::Android.App.Application.Context;
            if (context.CheckSelfPermission("android.permission.ACCESS_FINE_LOCATION") != global::Android.Content.PM.Permission.Granted
                && context.CheckSelfPermission("android.permission.ACCESS_COARSE_LOCATION") != global::Android.Content.PM.Permission.Granted)
            {
                throw new Java.Lang.SecurityException($"\"{provider}\" location provider requires ACCESS_COARSE_LOCATION or ACCESS_FINE_LOCATION permission.");
            }
            lock (_lock)
            {
                if (!_enabled.ContainsKey(provider))
                {
                    throw new ArgumentException($"provider \"{provider}\" does not exist");
                }
                if (!_listeners.Contains((provider, listener)))
                {
                    _listeners.Add((provider, listener));
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_lock)
            {
                _listeners.RemoveAll(l => l.Listener == listener);
            }
        }

        /// <summary>The last position an enabled provider reported; null before the first.</summary>
        public Location GetLastKnownLocation(string provider)
        {
            lock (_lock)
            {
                return _current != null && IsProviderEnabled(provider) ? Copy(_current, provider) : null;
            }
        }

        /// <summary>Stand-in only: the phone is at this position now; the listeners of the enabled providers hear of it.</summary>
        public void SetLocation(double latitude, double longitude, float accuracy = 10)
        {
            List<(string Provider, ILocationListener Listener)> targets;
            lock (_lock)
            {
                _current = new Location(GpsProvider)
                {
                    Latitude = latitude,
                    Longitude = longitude,
                    Accuracy = accuracy,
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                targets = _listeners.Where(l => IsProviderEnabled(l.Provider)).ToList();
            }
            foreach (var target in targets)
            {
                var location = Copy(_current, target.Provider);
                new Handler(Looper.MainLooper).Post(() => target.Listener.OnLocationChanged(location));
            }
        }

        /// <summary>Stand-in only: the user turns a provider on or off (the phone's location setting); its listeners hear of it.</summary>
        public void SetProviderEnabled(string provider, bool enabled)
        {
            List<ILocationListener> targets;
            lock (_lock)
            {
                _enabled[provider] = enabled;
                targets = _listeners.Where(l => l.Provider == provider).Select(l => l.Listener).ToList();
            }
            foreach (var listener in targets)
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (enabled)
                    {
                        listener.OnProviderEnabled(provider);
                    }
                    else
                    {
                        listener.OnProviderDisabled(provider);
                    }
                });
            }
        }

        private static Location Copy(Location location, string provider) => new Location(provider)
        {
            Latitude = location.Latitude,
            Longitude = location.Longitude,
            Accuracy = location.Accuracy,
            Time = location.Time
        };
    }
}
