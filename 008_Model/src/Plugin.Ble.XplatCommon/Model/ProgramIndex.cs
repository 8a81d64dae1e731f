/*
 * Explicit values 0 to 16. The aliases share numbers: HearingAid is P1 (0), Auto_BTE is 5, T_Coil
 * is BTB (10), Program5 is NotUsed (4) and Program5LiveListen is IPhone (9). Program6LiveListen
 * (16) is the only value past AutoPhone_BTB.
 */
namespace Model
{
    public enum ProgramIndex
    {
        P1 = 0,
        P2 = 1,
        P3 = 2,
        P4 = 3,
        NotUsed = 4,
        AutoPhone = 5,
        StreamerA = 6,
        StreamerB = 7,
        StreamerC = 8,
        IPhone = 9,
        BTB = 10,
        NotUsedA = 11,
        NotUsedB = 12,
        NotUsedC = 13,
        NotUsedD = 14,
        AutoPhone_BTB = 15,
        HearingAid = P1,
        Auto_BTE = AutoPhone,
        T_Coil = BTB,
        Program5 = NotUsed,
        Program5LiveListen = IPhone,
        Program6LiveListen = 16
    }
}
