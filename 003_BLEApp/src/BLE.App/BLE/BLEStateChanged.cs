/*
 * Handler type for IBLEManager.OnStateChanged, which receives the BLEState value.
 */
namespace BLE
{
    public delegate void BLEStateChanged(BLEState state);
}
