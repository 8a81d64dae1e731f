/*
 * Gives loggers a fixed level chosen at construction and routes every level method to the two
 * abstract WriteLog overloads, so a subclass supplies only those. The enabled flags compare
 * against the LogLevel property. That property is virtual, so a subclass such as MultiLogger can
 * compute it instead of using the stored value.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Base of a logger: every level method goes through <see cref="WriteLog(LogLevel, Exception, string)"/>.
    /// </summary>
    public abstract class LoggerBase : ILogger
    {
        private readonly LogLevel _logLevel;

        protected LoggerBase(LogLevel logLevel)
        {
            _logLevel = logLevel;
        }

        public virtual LogLevel LogLevel => _logLevel;

        public bool IsTraceEnabled => IsEnabled(LogLevel.Trace);
        public bool IsDebugEnabled => IsEnabled(LogLevel.Debug);
        public bool IsInfoEnabled => IsEnabled(LogLevel.Info);
        public bool IsWarnEnabled => IsEnabled(LogLevel.Warn);
        public bool IsErrorEnabled => IsEnabled(LogLevel.Error);
        public bool IsFatalEnabled => IsEnabled(LogLevel.Fatal);

        /// <summary>
        /// Level methods write without checking the enabled flags. Filtering by level is left to
        /// WriteLog, so callers use the flags to skip building costly messages.
        /// </summary>
        public void Trace(string message) => WriteLog(LogLevel.Trace, message);
        public void Trace(Exception ex, string message) => WriteLog(LogLevel.Trace, ex, message);
        public void Debug(string message) => WriteLog(LogLevel.Debug, message);
        public void Debug(Exception ex, string message) => WriteLog(LogLevel.Debug, ex, message);
        public void Info(string message) => WriteLog(LogLevel.Info, message);
        public void Info(Exception ex, string message) => WriteLog(LogLevel.Info, ex, message);
        public void Warn(string message) => WriteLog(LogLevel.Warn, message);
        public void Warn(Exception ex, string message) => WriteLog(LogLevel.Warn, ex, message);
        public void Error(string message) => WriteLog(LogLevel.Error, message);
        public void Error(Exception ex, string message) => WriteLog(LogLevel.Error, ex, message);
        public void Fatal(string message) => WriteLog(LogLevel.Fatal, message);
        public void Fatal(Exception ex, string message) => WriteLog(LogLevel.Fatal, ex, message);

        public abstract void WriteLog(LogLevel logLevel, string message);

        public abstract void WriteLog(LogLevel logLevel, Exception exception, string message);

        /// <summary>
        /// Enabled when the logger is not Off and its level is at or below the requested one, by
        /// enum order. Example: a Warn logger reports Warn, Error and Fatal enabled, and Trace,
        /// Debug and Info disabled.
        /// </summary>
        private bool IsEnabled(LogLevel logLevel)
        {
            return LogLevel != LogLevel.Off && LogLevel <= logLevel;
        }
    }
}
