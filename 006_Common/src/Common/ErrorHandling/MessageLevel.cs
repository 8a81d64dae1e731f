/*
 * Severity for presented and logged messages, ascending from Trace 0 to Fatal 5; LogLevel runs the
 * opposite way.
 */
namespace Common.ErrorHandling
{
    public enum MessageLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
