/*
 * Declares the Peripheral side: its dispatchers, router, logger factory and BLE manager, its
 * set-up and start calls, and a lookup by type.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// Lets a remote Central drive the local BLE of this system.
    /// </summary>
    public interface IRemoteCommunicationPeripheral
    {
        ICommandDispatcher CommandDispatcher { get; }

        IEventDispatcher EventDispatcher { get; }

        IRemoteChannelPeripheralRouter RemoteChannelPeripheralRouter { get; }

        ILoggerFactory LoggerFactory { get; }

        IBleManager BleManager { get; }

        Task InitializeAsync();

        /// <summary>
        /// Takes the BLE manager to expose; the custom interface provider may be left null.
        /// </summary>
        Task StartAsync(IBleManager bleManager, IRemoteCommunicationCustomInterfaceProvider<IRemoteCommunicationPeripheral> customInterfaceProvider = null);

        T GetByType<T>();
    }
}
