/*
 * Implicitly numbered: NoDevice 0 through DAI 4.
 */
namespace Model
{
    public enum ProgramDeviceType
    {
        NoDevice = 0,
        Telecoil,
        StreamerSAS,
        StreamerSpouseMic,
        DAI
    }
}
