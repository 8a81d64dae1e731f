/*
 * Hands out loggers that discard every message and report level Off, for places where no logging
 * is wanted.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Factory of loggers that drop every message.
    /// </summary>
    public class NullLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string loggerName)
        {
            return new NullLogger();
        }

        private sealed class NullLogger : LoggerBase
        {
            /// <summary>
            /// Off makes every enabled flag false, so guarded callers skip building messages at
            /// all.
            /// </summary>
            public NullLogger() : base(LogLevel.Off)
            {
            }

            public override void WriteLog(LogLevel logLevel, string message)
            {
            }

            public override void WriteLog(LogLevel logLevel, Exception exception, string message)
            {
            }
        }
    }
}
