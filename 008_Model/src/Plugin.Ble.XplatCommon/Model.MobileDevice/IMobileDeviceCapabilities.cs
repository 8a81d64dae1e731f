/*
 * Reports which ConnectionMethod the device requires.
 */
namespace Model.MobileDevice
{
    public interface IMobileDeviceCapabilities
    {
        ConnectionMethod RequiredConnectionMethod { get; }
    }
}
