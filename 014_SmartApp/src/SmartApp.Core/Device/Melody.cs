/*
 * Numbers the melodies a sound processor can play, starting at 1 with Program1Selected. Later
 * members such as Programmes1 and VolumeLimit are aliases with the same values as earlier names.
 */
namespace SmartApp.Core
{
    /// <summary>
    /// Enumerates the possible melodies played on a sound processor.
    /// </summary>
    public enum Melody
    {
        Program1Selected = 1,
        Program2Selected,
        Program3Selected,
        Program4Selected,
        VolumeChange,
        VolumeLimitReached,
        LowBatteryWarning,
        PowerDown,
        SoundProcessorOn,
        ProgramAutoPhoneSelected,
        ProgramDaiSelected,
        StreamingEnabled,
        WirelessPairingSucceeded,
        BtPhoneRinging,
        FlightModeSelected,
        /// <summary>
        /// Counting on from 1 gives BtbStreamingEnabled the value 16. WirelessExit is set to 18, so
        /// 17 has no name.
        /// </summary>
        BtbStreamingEnabled,
        WirelessExit = 18,
        /// <summary>
        /// An alias has the same value as its target, so ToString on that value may return either
        /// name.
        /// </summary>
        Programmes1 = Program1Selected,
        Programmes2 = Program2Selected,
        Programmes3 = Program3Selected,
        Programmes4 = Program4Selected,
        VolumeLimit = VolumeLimitReached,
        FlightmodeSelected = FlightModeSelected
    }
}
