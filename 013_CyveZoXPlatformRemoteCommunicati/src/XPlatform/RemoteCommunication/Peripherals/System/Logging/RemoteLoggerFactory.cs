/*
 * Hands out one RemoteLogger per name and relays their events through the peripheral router once
 * Initialize has supplied the router and command dispatcher. Initialize also subscribes to
 * ConfigureRemoteLoggingCommand. Its handler resets every known logger to Off, then applies the
 * command's name filters to set new levels. Dispose unsubscribes and drops the router, after which
 * sends do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.System.Logging
{
    public sealed class RemoteLoggerFactory : ILoggerFactory, IDisposable
    {
        private readonly List<RemoteLogger> _loggers = new List<RemoteLogger>();
        private readonly LogLevel _logLevel;

        private IRemoteChannelPeripheralRouter _remoteChannelPeripheralRouter;
        private ICommandDispatcher _dispatcher;
        private bool _disposed;

        public RemoteLoggerFactory(LogLevel logLevel)
        {
            _logLevel = logLevel;
        }

        public ILogger CreateLogger(string loggerName)
        {
            // Reuses a logger with the same name, so repeated calls for one name share one level
            // setting.
            var existingLogger = _loggers.SingleOrDefault(logger => logger.LoggerName == loggerName);
            if (existingLogger != null)
                return existingLogger;
            var logger = new RemoteLogger(loggerName, _logLevel, this);
            _loggers.Add(logger);
            return logger;
        }

        public void Initialize(ICommandDispatcher dispatcher, IRemoteChannelPeripheralRouter remoteChannelPeripheralRouter)
        {
            // Initialize may run only once; a second call throws instead of registering the
            // listener twice.
            if (_remoteChannelPeripheralRouter != null || _dispatcher != null)
                throw new InvalidOperationException("Unable to initialized RemoteLoggerFactory. Already initialized");

            _remoteChannelPeripheralRouter = remoteChannelPeripheralRouter ?? throw new ArgumentNullException(nameof(remoteChannelPeripheralRouter));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            _dispatcher.RegisterListener<ConfigureRemoteLoggingCommand>(ConfigureRemoteLoggingForAllLoggers);
        }
        public Task SendAsync(MessageLoggedEvent messageLoggedEvent)
        {
            // Before Initialize or after Dispose there is no router, so the event is discarded and
            // an empty task is returned.
            return _remoteChannelPeripheralRouter != null
                ? _remoteChannelPeripheralRouter.SendAsync(messageLoggedEvent)
                : Task.Run(() => { });
        }

        private Task<ResponseBase> ConfigureRemoteLoggingForAllLoggers(ConfigureRemoteLoggingCommand command)
        {
            // Every logger is switched Off first, so loggers that no filter matches stop sending.
            // Loggers created later start at the factory's constructor level, not at the
            // configured one.
            foreach (var logger in _loggers)
            {
                logger.SetLogLevel(LogLevel.Off);
            }

            foreach (var loggingParameter in command.RemoteLoggingParameters)
            {
                // Turns a wildcard filter into an anchored regex in which "*" matches any run of
                // characters and "?" matches one character. For example, "Ble*" matches
                // "BleManager" but not "MyBle". Parameters are applied in order, so a later match
                // overrides an earlier one.
                var wildcardRegexPattern = $"^{Regex.Escape(loggingParameter.LoggerNameFilter).Replace("\\*", ".*").Replace("\\?", ".")}$";
                var regex = new Regex(wildcardRegexPattern);
                foreach (var logger in _loggers)
                {
                    if (regex.IsMatch(logger.LoggerName))
                        logger.SetLogLevel(loggingParameter.LogLevel);
                }
            }

            var response = new ConfigureRemoteLoggingResponse
            {
                Id = command.Id
            };

            return Task.FromResult<ResponseBase>(response);
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _dispatcher?.UnregisterListener<ConfigureRemoteLoggingCommand>(ConfigureRemoteLoggingForAllLoggers);
            _dispatcher = null;
            _remoteChannelPeripheralRouter = null;

            _disposed = true;
        }
    }
}
