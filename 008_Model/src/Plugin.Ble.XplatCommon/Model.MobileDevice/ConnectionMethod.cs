/*
 * Auto is 0. BTLE is an alias of Direct, so both equal 1.
 */
namespace Model.MobileDevice
{
    public enum ConnectionMethod
    {
        Auto,

        Direct,

        BTLE = Direct
    }
}
