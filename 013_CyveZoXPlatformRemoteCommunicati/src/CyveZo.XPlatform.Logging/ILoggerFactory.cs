/*
 * Creates a logger by name; MultiLoggerFactory and NullLoggerFactory implement it.
 */
namespace CyveZo.XPlatform.Logging
{
    public interface ILoggerFactory
    {
        ILogger CreateLogger(string loggerName);
    }
}
