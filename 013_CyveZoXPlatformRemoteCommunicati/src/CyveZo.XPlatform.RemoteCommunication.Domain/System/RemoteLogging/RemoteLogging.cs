/*
 * Messages for remote logging: an event carrying one logged message with its logger name, level
 * and exception details, and a command with its response that sets which loggers are switched on,
 * by name filter and level. The event's values are fixed by its constructor; the command's
 * parameter list starts empty.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
    /// <summary>
    /// A message written to a remote logger.
    /// </summary>
    public class MessageLoggedEvent : EventBase
    {
        /// <summary>
        /// Exception message and stack trace arrive as separate strings rather than an Exception,
        /// so the event holds only text.
        /// </summary>
        public MessageLoggedEvent(string loggerName, LogLevel logLevel, string message, string exceptionMessage, string stackTrace)
        {
            LoggerName = loggerName;
            LogLevel = logLevel;
            Message = message;
            ExceptionMessage = exceptionMessage;
            StackTrace = stackTrace;
        }

        public string LoggerName { get; }

        public LogLevel LogLevel { get; }

        public string Message { get; }

        public string ExceptionMessage { get; }

        public string StackTrace { get; }
    }

    /// <summary>
    /// Switches on the remote loggers whose names match a filter (wildcards * and ?); all others are switched off.
    /// </summary>
    public class ConfigureRemoteLoggingCommand : CommandBase
    {
        /// <summary>
        /// Built from the class name with MessageOwner.PeripheralOnly, like the system commands.
        /// </summary>
        public override MessageType CommandType => new MessageType(nameof(ConfigureRemoteLoggingCommand), MessageOwner.PeripheralOnly);

        /// <summary>
        /// Empty array by default rather than null, so it can be enumerated without a check.
        /// </summary>
        public IEnumerable<RemoteLoggingParameter> RemoteLoggingParameters { get; set; } = new RemoteLoggingParameter[0];
    }

    public class RemoteLoggingParameter
    {
        /// <summary>
        /// Matched against logger names with the wildcards * and ?, e.g. a filter ending in *
        /// matches each name with that prefix.
        /// </summary>
        public string LoggerNameFilter { get; set; }

        /// <summary>
        /// Level set for the loggers this filter matches.
        /// </summary>
        public LogLevel LogLevel { get; set; }
    }

    public class ConfigureRemoteLoggingResponse : ResponseBase
    {
        public ConfigureRemoteLoggingResponse()
        {
        }

        public ConfigureRemoteLoggingResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }
}
