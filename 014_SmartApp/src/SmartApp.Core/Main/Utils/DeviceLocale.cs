/*
 * Immutable pair of a locale string and a LocationResolverType; the locale's separator is
 * normalised at construction.
 */
using SmartApp.Core.Enumerations;

namespace SmartApp.Core
{
    public class DeviceLocale
    {
        public DeviceLocale(string locale, LocationResolverType locationResolverType)
        {
            // For example, 'en_US' becomes 'en-US'; a null locale throws here.
            Locale = locale.Replace("_", "-");
            LocationResolverType = locationResolverType;
        }

        public string Locale { get; } //ex: en-US
        public LocationResolverType LocationResolverType { get; }
    }
}
