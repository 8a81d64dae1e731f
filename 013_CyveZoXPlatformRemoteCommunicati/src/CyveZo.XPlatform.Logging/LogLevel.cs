namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Log levels, ordered by rising severity. <see cref="Off"/> switches a logger off.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }
}
