/*
 * Combines the charging states of both sides of a hearing system into one ChargingConfiguration
 * value.
 */
using CyveZo.App.HI;

namespace Model
{
    public static class HearingSystemExtensions
    {
        public static ChargingConfiguration GetChargingConfiguration(this IHearingSystem hearingSystem)
        {
            // Only the Charging state counts, and any other state means that side is not charging.
            // For example, left charging and right not charging gives Left.
            bool left = hearingSystem.HILeft.BatteryChargingState == HIBatteryChargingState.Charging;
            bool right = hearingSystem.HIRight.BatteryChargingState == HIBatteryChargingState.Charging;

            if (left)
            {
                if (right)
                {
                    return ChargingConfiguration.Both;
                }
                else
                {
                    return ChargingConfiguration.Left;
                }
            }
            else
            {
                if (right)
                {
                    return ChargingConfiguration.Right;
                }
                else
                {
                    return ChargingConfiguration.None;
                }
            }
        }
    }
}
