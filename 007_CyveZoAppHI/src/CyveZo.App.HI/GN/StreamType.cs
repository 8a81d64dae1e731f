/*
 * Lists stream mix-in kinds; IPhone and Bluetooth are aliases sharing those values.
 */
namespace CyveZo.App.HI.GN
{
    public enum StreamType
    {
        NoMixIn = 0,
        iPhoneMixIn = 1,
        BTBMixIn = 2,
        IPhone = iPhoneMixIn,
        Bluetooth = BTBMixIn,
    }
}
