namespace SmartApp.Core.Enumerations
{
    /// <summary>
    /// Enumerates the progress of a firmware update for a sound processor.
    /// </summary>
    public enum FirmwareUpdateProgress
    {
        Started,
        Finished,
        Failed,
        NotPerformedSoundProcessorDisconnected,
        TimedOut,
        Completed = Finished,
        Succeeded = Finished,
        Inprogress = Started
    }
}
