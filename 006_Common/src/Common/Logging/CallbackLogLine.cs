/*
 * Callback type that receives a single log line as a string.
 */
namespace Common.Logging
{
    public delegate void CallbackLogLine(string logLine);
}
