namespace SmartApp.Core
{
    /// <summary>
    /// Enumerates the possible pattern used to indicate an event via the display of a sound processor.
    /// </summary>
    public enum VisualIndication
    {
        VolumeChange = 1,
        VolumeLimitReached,
        Program1Selected = 9,
        Program2Selected,
        Program3Selected,
        Program4Selected,
        Program5Selected,
        ProgramStreamingSelected,
        LowBatteryWarning,
        SoundProcessorOn,
        FlightModeSelected,
        ActiveProgramme1 = Program1Selected,
        ActiveProgramme2 = Program2Selected,
        ActiveProgramme3 = Program3Selected,
        ActiveProgramme4 = Program4Selected,
        ChangeVolume = VolumeChange,
        BatteryLow = LowBatteryWarning,
        ListenToStream = ProgramStreamingSelected,
        FlightModeOn = FlightModeSelected
    }
}
