/*
 * Explicit values 0 to 10. TV1 aliases SASType1 (1), so printing 1 may yield either name.
 */
namespace Model
{
    public enum ProgramAccessoryType
    {
        NoAccessory = 0,
        SASType1 = 1,
        SpouseMicType1 = 2,
        SASType2 = 3,
        SpouseMicType2 = 4,
        SpouseMicProType2 = 5,
        SpouseMicMicroType2 = 6,
        BluetoothRemoteMic = 7,
        BluetoothLowEnergyPhone = 8,
        DECTPhone = 9,
        GenericAudioPhone = 10,
        TV1 = SASType1
    }
}
