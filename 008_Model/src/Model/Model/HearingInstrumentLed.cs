/*
 * Lists LED patterns; only Idle has an explicit value, so each later member is one more than the
 * previous one.
 */
namespace Model
{
    public enum HearingInstrumentLed
    {
        /// <summary>
        /// Inserting a member shifts every later value; as declared, BTLEDemoLed is 24.
        /// </summary>
        Idle = 0,
        VolumeChange,
        VolumeMaxMin,
        Status1,
        Status2,
        Status3,
        Status4,
        Status5,
        StatusStream,
        Program1,
        Program2,
        Program3,
        Program4,
        Program5,
        ProgramStream,
        LowBattery,
        NormalStart,
        FlightModeStart,
        StatusStreamerA,
        StatusStreamerB,
        StatusStreamerC,
        BTBStreamer,
        BTLEConnect,
        BTLEDisconnect,
        BTLEDemoLed
    }
}
