/*
 * Severity or outcome levels for log entries. Unknown is 0.
 */
namespace SmartApp.Core.Enumerations
{
    public enum LoggingType
    {
        Unknown,
        Information,
        Success,
        Warning,
        Error,
        Failed
    }
}
