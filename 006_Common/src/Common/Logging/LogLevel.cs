namespace Common.Logging
{
    public enum LogLevel
    {
        /// <summary>
        /// Logging is off.
        /// </summary>
        Off = 0,


        /// <summary>
        /// Fatal log level.
        /// </summary>
        Fatal = 1,


        /// <summary>
        /// Error log level.
        /// </summary>
        Error = 2,


        /// <summary>
        /// Warn log level.
        /// </summary>
        Warn = 3,


        /// <summary>
        /// Info log level.
        /// </summary>
        Info = 4,


        /// <summary>
        /// Debug log level.
        /// </summary>
        Debug = 5,


        /// <summary>
        /// Trace log level.
        /// </summary>
        Trace = 6
    }
}
