/*
 * Lists proximity pairing accessory types; four upper-case aliases reuse existing values rather
 * than adding new ones.
 */
namespace Model
{
    public enum HIProximityPairingAccessoryType
    {
        NoAccessory,
        SASType1,
        SpouseMicType1,
        SASType2,
        SpouseMicType2,
        SpouseMicProType2,
        SpouseMicMicroType2,
        /// <summary>
        /// Values jump to 8 here and to 12 below, so 7, 10 and 11 have no name.
        /// </summary>
        BTBType1 = 8,
        BTBType2,
        RCType1 = 12,
        RCType2,
        BTB_LINK = BTBType1,
        BTB_VOLUME = BTBType2,
        REMOTE_CTRL = RCType1,
        RF_USB = RCType2
    }
}
