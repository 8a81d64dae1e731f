/*
 * Internal token codes 0 to 8; UC aliases HO, so both equal 2.
 */
namespace Model
{
    enum DeviceConfigurationToken
    {
        None = 0,
        HC = 1,
        UC = HO,
        HO = 2,
        NC = 3,
        NO = 4,
        LC = 5,
        LO = 6,
        EC = 7,
        EO = 8
    }
}
