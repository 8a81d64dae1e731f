/*
 * Lists melodies with explicit values 0 to 23, each used by exactly one member except None, which
 * aliases Idle.
 */
namespace Model
{
    public enum HearingInstrumentMelody
    {
        Idle,
        None = Idle,
        Kill = 22,
        Busy = 23,
        VolumeChange = 5,
        VolumeLimitReached = 6,
        Program1Selected = 1,
        Program2Selected = 2,
        Program3Selected = 3,
        Program4Selected = 4,
        DAIProgramSelected = 11,
        AutoPhoneProgramSelected = 10,
        StreamingEnabled = 12,
        BTBStreamingEnabled = 16,
        BTPhoneRinging = 14,
        /// <summary>
        /// Delay values do not follow duration: 5 s is 21, 10 s is 9, 20 s is 19 and 30 s is 20.
        /// </summary>
        DelayedActivation5Sec = 21,
        DelayedActivation10Sec = 9,
        DelayedActivation20Sec = 19,
        DelayedActivation30Sec = 20,
        DeviceDiagnostics = 17,
        FlightMode = 15,
        LowBatteryWarning = 7,
        PowerDown = 8,
        WirelessPairingSucceeded = 13,
        WirelessExit = 18
    }
}
