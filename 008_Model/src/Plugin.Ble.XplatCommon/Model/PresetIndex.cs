/*
 * Implicitly numbered from 0: P4 = 3 and AutoPhone = 4, whereas ProgramIndex.AutoPhone is 5.
 */
namespace Model
{
    public enum PresetIndex
    {
        P1 = 0,
        P2,
        P3,
        P4,
        AutoPhone,
        Streamer,
        IPhoneBTB
    }
}
