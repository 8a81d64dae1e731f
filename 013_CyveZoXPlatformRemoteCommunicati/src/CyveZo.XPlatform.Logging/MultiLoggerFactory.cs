/*
 * Sends log messages to the loggers of several factories. Factories are added first. Each
 * CreateLogger asks every added factory for a logger of that name and wraps them all in one
 * MultiLogger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Factory whose loggers write every message to the loggers of all added factories.
    /// </summary>
    public class MultiLoggerFactory : ILoggerFactory
    {
        private readonly List<ILoggerFactory> _factories = new List<ILoggerFactory>();

        public void Add(ILoggerFactory loggerFactory)
        {
            // A null factory is rejected here instead of failing later inside CreateLogger.
            if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));
            _factories.Add(loggerFactory);
        }

        public ILogger CreateLogger(string loggerName)
        {
            // ToList copies the loggers at creation, so factories added later never reach loggers
            // that already exist; with no factories, the logger writes nowhere.
            return new MultiLogger(_factories.Select(f => f.CreateLogger(loggerName)).ToList());
        }

        private sealed class MultiLogger : LoggerBase
        {
            private readonly IList<ILogger> _loggers;

            /// <summary>
            /// The Trace passed to the base goes unused because LogLevel is overridden. Example:
            /// inner loggers at Warn and Debug give Debug, so IsDebugEnabled is true; with no inner
            /// loggers the level is Off.
            /// </summary>
            public MultiLogger(IList<ILogger> loggers) : base(LogLevel.Trace)
            {
                _loggers = loggers;
            }

            /// <summary>
            /// The most verbose level of the loggers written to.
            /// </summary>
            public override LogLevel LogLevel => _loggers.Count == 0 ? LogLevel.Off : _loggers.Min(l => l.LogLevel);

            /// <summary>
            /// Every message goes to every inner logger whatever its level; each one filters for
            /// itself.
            /// </summary>
            public override void WriteLog(LogLevel logLevel, string message)
            {
                foreach (var logger in _loggers)
                    logger.WriteLog(logLevel, message);
            }

            public override void WriteLog(LogLevel logLevel, Exception exception, string message)
            {
                foreach (var logger in _loggers)
                    logger.WriteLog(logLevel, exception, message);
            }
        }
    }
}
