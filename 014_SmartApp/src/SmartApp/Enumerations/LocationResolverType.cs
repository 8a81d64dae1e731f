/*
 * Sources for resolving a location. LocationSimCard and LocationFallbackDevice are aliases of
 * SimCard and DeviceCountry.
 */
namespace SmartApp.Core.Enumerations
{
    public enum LocationResolverType
    {
        Unknown,
        GPS,
        SimCard,
        DeviceCountry,
        DeviceLanguage,
        LocationSimCard = SimCard,
        LocationFallbackDevice = DeviceCountry
    }
}
