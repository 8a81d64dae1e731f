/*
 * Immutable pair of a country code and a LocationResolverType; both are stored exactly as passed,
 * with no validation.
 */
using SmartApp.Core.Enumerations;

namespace SmartApp.Core
{
    public class DeviceCountry
    {
        public DeviceCountry(string countryCode, LocationResolverType locationResolverType)
        {
            CountryCode = countryCode;
            LocationResolverType = locationResolverType;
        }

        public string CountryCode { get; }
        public LocationResolverType LocationResolverType { get; }
    }
}
