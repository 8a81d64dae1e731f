/*
 * Turns log lines into MessageLoggedEvent objects and sends them through the RemoteLoggerFactory
 * that created it. It filters by a level the factory can change later via SetLogLevel, and it
 * keeps its name so the factory can match it against remote configuration filters.
 */
using System;

using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.System.Logging
{
    /// <summary>
    ///     Logger meant to communicate between remote processes through events
    /// </summary>
    /// <remarks>
    ///     This logger will convert the logs into a serializable type so that when sent across process boundaries with json it will
    ///     look human readable
    /// </remarks>
    public class RemoteLogger : LoggerBase
    {
        private const int MAX_CHARACTERS_OF_STACK_TRACE_TO_TRANSMIT = 4000;

        private readonly RemoteLoggerFactory _remoteLoggerFactory;
        /// <summary>
        /// The LogLevel override reads this field rather than the value given to the base
        /// constructor, so SetLogLevel takes effect at once.
        /// </summary>
        private LogLevel _logLevel;

        public override LogLevel LogLevel => _logLevel;
        internal string LoggerName { get; }

        public RemoteLogger(string loggerName, LogLevel logLevel, RemoteLoggerFactory remoteLoggerFactory) : base(logLevel)
        {
            LoggerName = loggerName;
            _remoteLoggerFactory = remoteLoggerFactory;
            _logLevel = logLevel;
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            _logLevel = logLevel;
        }

        public override void WriteLog(LogLevel logLevel, string logMessage)
        {
            WriteLog(logLevel, null, logMessage);
        }

        /// <summary>
        /// This runs as async void, so callers never wait for delivery. Any exception, including
        /// the null-message check, is caught and dropped here.
        /// </summary>
        public override async void WriteLog(LogLevel logLevel, Exception exception, string logMessage)
        {
            try
            {
                if (logMessage == null)
                    throw new ArgumentNullException(nameof(logMessage));
                // Sends only when the message level is at or above the configured level, and never
                // when the logger is Off.
                if (LogLevel > logLevel || LogLevel == LogLevel.Off)
                    return;

                var stackTraceToSend = exception?.StackTrace;
                // Truncates the trace to its first 4000 characters; a 5000-character trace is sent
                // as its first 4000.
                if (stackTraceToSend?.Length > MAX_CHARACTERS_OF_STACK_TRACE_TO_TRANSMIT)
                    stackTraceToSend = stackTraceToSend.Remove(MAX_CHARACTERS_OF_STACK_TRACE_TO_TRANSMIT);

                await _remoteLoggerFactory.SendAsync(new MessageLoggedEvent(LoggerName, logLevel, logMessage, exception?.Message, stackTraceToSend));
            }
            catch (Exception)
            {
            }
        }
    }
}
