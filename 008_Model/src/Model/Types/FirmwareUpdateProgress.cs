namespace Model
{
    /// <summary>
    /// Where a firmware update is: its phase and how much of the update is done (0 to 1).
    /// </summary>
    public struct FirmwareUpdateProgress
    {
        public FirmwareUpdateProgress(FirmwareUpdateManagerFirmwareUpdatePhase phase, double percentageCompleted)
        {
            Phase = phase;
            PercentageCompleted = percentageCompleted;
        }

        public FirmwareUpdateManagerFirmwareUpdatePhase Phase { get; }

        public double PercentageCompleted { get; }

        public override string ToString() => $"{Phase} {PercentageCompleted:P0}";
    }

    /// <summary>
    /// What is known of an instrument whose firmware update was interrupted.
    /// </summary>
    public struct FirmwareUpdateRecoveryInfo
    {
        public FirmwareUpdateRecoveryInfo(HearingInstrumentSide side, bool criticalChangesMade, bool isInDFUMode)
        {
            Side = side;
            CriticalChangesMade = criticalChangesMade;
            IsInDFUMode = isInDFUMode;
        }

        public HearingInstrumentSide Side { get; }
        public bool CriticalChangesMade { get; }
        public bool IsInDFUMode { get; }
    }
}
