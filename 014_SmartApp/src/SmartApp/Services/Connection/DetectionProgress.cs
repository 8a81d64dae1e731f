namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Detection progress state.
    /// </summary>
    public enum DetectionProgress
    {
        /// <summary>
        /// Initial state and when discovery is finished.
        /// </summary>
        Idle = 0,

        /// <summary>
        /// App has trigger start of discovery and actively search for sound processors.
        /// </summary>
        Searching,

        /// <summary>
        /// Fake state between discovery and bonding.
        /// </summary>
        ReadingData,

        /// <summary>Same as Idle.</summary>
        None = Idle,

        /// <summary>Same as Searching.</summary>
        SearchingStart = Searching,

        /// <summary>Same as ReadingData.</summary>
        SearchingEnd = ReadingData
    }
}
