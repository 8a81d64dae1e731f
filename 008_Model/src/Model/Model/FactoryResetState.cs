/*
 * Lists factory reset codes: Idle 0, started 0x01, finished 0x10, failures 0xE0, 0xE1 and 0xEB;
 * not a flags enum.
 */
namespace Model
{
    public enum FactoryResetState
    {
        Idle = 0,
        FactoryResetStarted = 0x01,
        FactoryResetFinished = 0x10,
        FactoryResetFailed = 0xE0,
        FactoryResetFailedCommandRejected = 0xE1,
        FactoryResetFailedHIBusy = 0xEB
    }
}
