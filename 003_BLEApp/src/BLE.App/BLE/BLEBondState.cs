/*
 * Bond states with alias names mapped onto four values; for example, NONE equals Unbounded (0).
 */
namespace BLE
{
    public enum BLEBondState
    {
        Unbounded = 0,
        Bonding = 1,
        Bonded = 2,
        Unavailable = 3,
        Unbonded = Unbounded,
        NONE = Unbounded,
        Pending = Bonding,
        BONDED = Bonded,
        Unknown = Unavailable
    }
}
