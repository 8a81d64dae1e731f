/*
 * Exposes one BLE descriptor to remote read and write commands. The constructor registers two
 * handlers with the command dispatcher, keyed to this descriptor. Each handler logs the incoming
 * command, calls the descriptor, and turns the outcome into a response that carries the command's
 * id. Exceptions thrown by the descriptor call come back as error responses. Dispose unregisters
 * the same two handlers.
 */
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble
{
    /// <summary>
    /// ProxyBleDescriptor
    /// </summary>
    internal class ProxyBleDescriptor : IDisposable
    {
        /// <summary>
        /// The descriptor that both handlers act on. It is also the key under which the dispatcher
        /// registers and unregisters them.
        /// </summary>
        private readonly IBleDescriptor _bleDescriptor;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// Set once the handlers are unregistered, so a repeated Dispose does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyBleDescriptor"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="commandDispatcher">The command dispatcher.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public ProxyBleDescriptor(IBleDescriptor descriptor, ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory)
        {
            _bleDescriptor = descriptor;
            _commandDispatcher = commandDispatcher;
            // A null factory falls back to NullLoggerFactory, so the handlers can log without null
            // checks.
            _logger = (loggerFactory ?? new NullLoggerFactory()).CreateLogger("ProxyBleDescriptor");

            // Handlers are registered per command type together with this descriptor. Dispose
            // removes them by passing the same descriptor and the same methods.
            _commandDispatcher.RegisterDescriptorListener<ReadDescriptorCommand>(_bleDescriptor, ReadDescriptor);
            _commandDispatcher.RegisterDescriptorListener<WriteDescriptorCommand>(_bleDescriptor, WriteDescriptor);
        }

        /// <summary>
        /// Writes the descriptor.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        private async Task<ResponseBase> WriteDescriptor(WriteDescriptorCommand command)
        {
            // Tracing runs before the try block, so an exception here reaches the dispatcher
            // instead of becoming an error response.
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // The write-without-response flag from the command is handed straight to the
                // descriptor.
                await _bleDescriptor.Write(command.Parameters.Value, command.Parameters.WriteWithoutResponse);
                return new WriteDescriptorResponse { Id = command.Id };
            }
            catch (InsufficientAuthenticationException ex)
            {
                // Authentication failures are logged as warnings and answered with the
                // InsufficientAuthentication code. Any other failure falls through to the general
                // handler below.
                _logger.Warn(ex, string.Format("Unable to write Characteristics: Insufficient-Authentication. id: {0}.", command.Id));
                return new WriteDescriptorResponse(ResponseErrors.InsufficientAuthentication, string.Format("Unable to write Descriptor: Insufficient-Authentication. id: {0}.", command.Id)) { Id = command.Id };
            }
            catch (Exception ex)
            {
                // Any other exception is logged as an error and answered with the Unknown code,
                // with the exception message included in the response text.
                _logger.Error(ex, string.Format("Error handing WriteDescriptor Command with id {0}: {1}.", command.Id, ex.Message));
                return new WriteDescriptorResponse(ResponseErrors.Unknown, string.Format("Error handing WriteDescriptor command with id {0} {1}", command.Id, ex.Message)) { Id = command.Id };
            }
        }

        /// <summary>
        /// Reads the descriptor.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        private async Task<ResponseBase> ReadDescriptor(ReadDescriptorCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // The value read is returned unchanged in the response, and its Id matches the
                // command.
                var value = await _bleDescriptor.Read();
                return new ReadDescriptorResponse { Id = command.Id, Value = value };
            }
            catch (InsufficientAuthenticationException ex)
            {
                // As with writes, an authentication failure gets its own error code instead of
                // Unknown.
                _logger.Warn(ex, string.Format("Unable to read Characteristics: Insufficient-Authentication. id: {0}.", command.Id));
                return new ReadDescriptorResponse(ResponseErrors.InsufficientAuthentication, string.Format("Unable to read Characteristics: Insufficient-Authentication. id: {0}.", command.Id)) { Id = command.Id };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("Exception occurred while handling ReadDescriptor command with id {0}: {1}", command.Id, ex.Message));
                return new ReadDescriptorResponse(ResponseErrors.Unknown, string.Format("Error handing ReadDescriptor command with id {0} {1}", command.Id, ex.Message)) { Id = command.Id };
            }
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            // Only the first call unregisters the handlers.
            if (!_disposed)
            {
                _commandDispatcher.UnregisterDescriptorListener<ReadDescriptorCommand>(_bleDescriptor, ReadDescriptor);
                _commandDispatcher.UnregisterDescriptorListener<WriteDescriptorCommand>(_bleDescriptor, WriteDescriptor);

                // The flag is set after both unregister calls. If one of them throws, the flag
                // stays false and a later Dispose tries again.
                _disposed = true;
            }
        }
    }
}
