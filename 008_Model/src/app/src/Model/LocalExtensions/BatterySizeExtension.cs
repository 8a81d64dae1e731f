/*
 * True only for the ReChargable battery size; every other size counts as non-rechargeable.
 */
using CyveZo.XPlatform.BleIdentifier;

namespace Model
{
    public static class BatterySizeExtension
    {
        public static bool IsRechargeableBattery(this BatterySize batterySize)
        {
            return batterySize == CyveZo.XPlatform.BleIdentifier.BatterySize.ReChargable;
        }
    }
}
