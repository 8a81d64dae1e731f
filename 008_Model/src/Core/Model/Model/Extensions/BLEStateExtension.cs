/*
 * Adds a check that is true for PoweredOff or Unauthorized and false for every other BLE state.
 */
namespace Model.Extensions
{
    public static class BLEStateExtension
    {
        public static bool IsOffOrUnauthorized(this BLE.BLEState state) {
            return state == BLE.BLEState.PoweredOff || state == BLE.BLEState.Unauthorized;
        }
    }
}
