/*
 * Answers the central's request for the protocol versions this peripheral supports. The
 * constructor subscribes the handler to the command dispatcher and Dispose removes that
 * subscription, so commands are handled only while the instance is alive and not yet disposed. The
 * handler logs both version ranges and replies with the peripheral's minimum and maximum, echoing
 * the command id. Any exception becomes an error response rather than escaping to the dispatcher.
 */
using System;
using System.Threading.Tasks;

using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.System
{
    internal class ProtocolVersionCommandsHandler : IDisposable
    {
        private readonly ILogger _logger;
        private readonly ICommandDispatcher _commandDispatcher;
 
        public ProtocolVersionCommandsHandler(ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory)
        {
            _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            // A missing logger factory falls back to a null logger, so later logging calls need no
            // null checks.
            _logger = loggerFactory == null ? new NullLoggerFactory().CreateLogger(nameof(ProtocolVersionCommandsHandler)) : loggerFactory.CreateLogger(nameof(ProtocolVersionCommandsHandler));

            _commandDispatcher.RegisterListener<GetSupportedProtocolVersionsCommand>(GetSupportedProtocolVersions);
        }

        #region Cleanup
        public void Dispose()
        {
            // Must pass the same handler that was registered in the constructor so the dispatcher
            // can find and remove it.
            _commandDispatcher.UnregisterListener<GetSupportedProtocolVersionsCommand>(GetSupportedProtocolVersions);
        }
        #endregion

        #region Protocol version handling
        private async Task<ResponseBase> GetSupportedProtocolVersions(GetSupportedProtocolVersionsCommand command)
        {
            try
            {
                // Logs the central's range from the command beside the peripheral's own range.
                _logger.Debug($"Asked for supported protocol versions.{Environment.NewLine} Central - Minimum: {command.Versions.MinimumVersion} - Maximum: {command.Versions.MaximumVersion}{Environment.NewLine}Peripheral - Minimum: {SupportedProtocolVersion.ProtocolVersion.MinimumVersion} - Maximum: {SupportedProtocolVersion.ProtocolVersion.MaximumVersion}");
                // Copies the minimum and maximum into a new version info object for the reply.
                return await Task.FromResult(new GetSupportedProtocolVersionsResponse
                {
                    Id = command.Id,
                    Versions = new ProtocolVersionInfo(SupportedProtocolVersion.ProtocolVersion.MinimumVersion, SupportedProtocolVersion.ProtocolVersion.MaximumVersion)
                });
            }
            catch (Exception e)
            {
                // When there is no inner exception, the null-conditional leaves that part of the
                // message empty.
                _logger.Error(e, $"Error handling {nameof(GetSupportedProtocolVersionsCommand)} with id {command.Id}: {e.Message}. Inner exception: {e.InnerException?.Message}");
                // Reports the failure to the central as an OtherError response instead of
                // rethrowing it.
                return new GetSupportedProtocolVersionsResponse(ResponseErrors.OtherError, $"Error handing GetSupportedProtocolVersions command with id {command.Id}");
            }
        }
        #endregion
    }
}
