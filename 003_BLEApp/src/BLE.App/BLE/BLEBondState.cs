namespace BLE
{
    public enum BLEBondState
    {
        Unbounded = 0,
        Bonding = 1,
        Bonded = 2,
        Unavailable = 3
    }
}
