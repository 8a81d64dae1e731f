/*
 * Flags for battery types; MixedBatteryTypes is 3, which is RechargeableOnly and
 * NonRechargeableOnly combined.
 */
using System;

namespace Model
{
    [Flags]
    public enum HearingSystemBatterySetup
    {
        
        NoBatteries = 0,
        RechargeableOnly = 1,
        NonRechargeableOnly = 2,
        MixedBatteryTypes = 3
        
    }
}
