using System.Collections.Generic;

namespace Common.Logging
{
    /// <summary>
    /// Interface that allows for checking if a certain logger supports a certain log level.
    /// </summary>
    public interface ILogLevels
    {
        IEnumerable<LogLevel> LogLevels { get; }
    }
}
