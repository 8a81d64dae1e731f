/*
 * Logging contract: a level, one enabled flag per level, and for each level a method with and
 * without an exception, plus WriteLog taking the level as a value.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    public interface ILogger
    {
        LogLevel LogLevel { get; }

        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void Trace(string message);
        void Trace(Exception ex, string message);
        void Debug(string message);
        void Debug(Exception ex, string message);
        void Info(string message);
        void Info(Exception ex, string message);
        void Warn(string message);
        void Warn(Exception ex, string message);
        void Error(string message);
        void Error(Exception ex, string message);
        void Fatal(string message);
        void Fatal(Exception ex, string message);

        /// <summary>
        /// Lets callers pick the level at run time instead of choosing a level method.
        /// </summary>
        void WriteLog(LogLevel logLevel, string message);
        void WriteLog(LogLevel logLevel, Exception ex, string message);
    }
}
