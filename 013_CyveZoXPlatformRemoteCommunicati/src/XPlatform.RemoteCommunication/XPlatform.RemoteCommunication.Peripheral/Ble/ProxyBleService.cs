/*
 * Mirrors one BLE service for the remote channel. The constructor registers two discovery handlers
 * with the command dispatcher under the wrapped service, and each handler queries the service and
 * answers with a response carrying the command's Id. Discovered characteristics and included
 * services get their own child proxies, built with the same router, dispatcher and logger factory.
 * The proxies are stored in dictionaries keyed by the underlying object, so repeat discovery
 * reuses them. Failures are logged and turned into an InternalServerError response instead of
 * being thrown. Dispose unregisters both handlers, then disposes and clears every child proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Ble
{
    internal sealed class ProxyBleService : IDisposable
    {
        private readonly IBleService _bleService;
        private readonly IRemoteChannelPeripheralRouter _peripheralRouter;
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;

        public Uuid Uuid => _bleService.Uuid;

        private bool _disposed;
        /// <summary>
        /// Child proxies keyed by the wrapped characteristic; entries are only added for
        /// characteristics not yet present, so a proxy made by an earlier discovery is kept.
        /// </summary>
        private readonly Dictionary<IBleCharacteristic, ProxyBleCharacteristic> _characteristics;
        /// <summary>
        /// Nested proxies for included services, each of which registers its own discovery
        /// listeners in its constructor.
        /// </summary>
        private readonly Dictionary<IBleService, ProxyBleService> _includedServices;
        private readonly object _characteristicsLock = new object();

        public ProxyBleService(IBleService service, IRemoteChannelPeripheralRouter peripheralRouter, ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory)
        {
            _bleService = service ?? throw new ArgumentNullException(nameof(service));
            _commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            _peripheralRouter = peripheralRouter;
            // Falls back to a no-op factory; the factory itself is kept, not only the logger,
            // because every child proxy is created from it.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger(nameof(ProxyBleService));

            _characteristics = new Dictionary<IBleCharacteristic, ProxyBleCharacteristic>();
            _includedServices = new Dictionary<IBleService, ProxyBleService>();

            // Both listeners are keyed by this service, and Dispose unregisters the same service
            // and method pairs.
            _commandDispatcher.RegisterServiceListener<DiscoverCharacteristicsCommand>(_bleService, DiscoverCharacteristicsCommand);
            _commandDispatcher.RegisterServiceListener<DiscoverIncludedServicesCommand>(_bleService, DiscoverIncludedServices);

            _logger.Debug($"ProxyBleService with id {service.Uuid} created");
        }

        private async Task<ResponseBase> DiscoverIncludedServices(DiscoverIncludedServicesCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // Materialized once so the same list feeds both the proxy loop and the response.
                var result = (await _bleService.DiscoverIncludedServices()).ToList();

                // Except yields distinct items not yet proxied: if discovery returns A, B, B and A
                // already has a proxy, exactly one new proxy is made, for B.
                var services = result.Except(_includedServices.Keys);
                foreach (var service in services)
                {
                    _includedServices[service] = new ProxyBleService(service, _peripheralRouter, _commandDispatcher, _loggerFactory);
                }

                // Lists the UUID of every returned service, including ones that already had a
                // proxy.
                return new DiscoverIncludedServicesResponse
                {
                    Id = command.Id,
                    Services = result.Select(s => s.Uuid).ToArray()
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing DiscoverIncludedServicesCommand with id {command.Id}: {ex.Message}.");

                // The error response still carries the command Id so the caller can match it to
                // its request.
                return new DiscoverIncludedServicesResponse(ResponseErrors.InternalServerError, $"Error handing DiscoverIncludedServicesCommand with id {command.Id} {ex.Message}") { Id = command.Id };
            }
        }

        private async Task<ResponseBase> DiscoverCharacteristicsCommand(DiscoverCharacteristicsCommand command)
        {
            command.TraceCommandBaseToLogger(_logger);

            try
            {
                // Only the characteristic UUIDs named in the command's parameters are passed to
                // the service.
                var result = (await _bleService.DiscoverCharacteristics(command.Parameters.CharacteristicUuids)).ToList();

                // Add each characteristic to the proxy so it can be interacted with later.
                lock (_characteristicsLock)
                {
                    // ToList captures the difference before the loop writes to the dictionary, so
                    // its keys are not changed while being read.
                    foreach (var characteristic in result.Except(_characteristics.Keys).ToList())
                    {
                        _characteristics[characteristic] = new ProxyBleCharacteristic(characteristic, _peripheralRouter, _commandDispatcher, _loggerFactory);
                    }
                }

                return new DiscoverCharacteristicsResponse
                {
                    Id = command.Id,
                    Characteristics = GetDiscoveredCharacteristics(result)
                };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error handing DiscoverCharacteristicsCommand with id {command.Id}: {ex.Message}.");

                return new DiscoverCharacteristicsResponse(ResponseErrors.InternalServerError, $"Error handing DiscoverCharacteristicsCommand with id {command.Id} {ex.Message}") { Id = command.Id };
            }
        }

        private static DiscoverCharacteristicsResponse.DiscoveredCharacteristics[] GetDiscoveredCharacteristics(IList<IBleCharacteristic> result)
        {
            // A null or empty result yields an empty array rather than null.
            if (result == null || !result.Any())
            {
                return new DiscoverCharacteristicsResponse.DiscoveredCharacteristics[0];
            }

            return result.Select(bleCharacteristic => new DiscoverCharacteristicsResponse.DiscoveredCharacteristics
            {
                Uuid = bleCharacteristic.Uuid,
                Properties = bleCharacteristic.Properties
            })
            .ToArray();
        }

        public void Dispose()
        {
            // Makes repeat calls do nothing, so listeners and children are released once.
            if (_disposed)
            {
                return;
            }

            _commandDispatcher.UnregisterServiceListener<DiscoverCharacteristicsCommand>(_bleService, DiscoverCharacteristicsCommand);
            _commandDispatcher.UnregisterServiceListener<DiscoverIncludedServicesCommand>(_bleService, DiscoverIncludedServices);

            // Children are disposed before the dictionaries are cleared so no proxy is dropped
            // still registered.
            foreach (var characteristic in _characteristics)
            {
                characteristic.Value.Dispose();
            }

            _characteristics.Clear();

            foreach (var service in _includedServices)
            {
                service.Value.Dispose();
            }

            _includedServices.Clear();

            _disposed = true;
        }
    }
}
