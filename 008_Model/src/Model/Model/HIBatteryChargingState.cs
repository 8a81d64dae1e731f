/*
 * Lists two charging states, with NotCharging as the default zero value.
 */
namespace Model
{
    public enum HIBatteryChargingState
    {
        NotCharging,
        Charging
    }
}
