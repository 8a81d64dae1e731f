using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// A custom interface provider that wants to know when the Peripheral has hooked up its BLE manager.
    /// </summary>
    public interface IRemoteCommunicationPeripheralBleInterfacesRegisteredProvider
    {
        void OnBleInterfacesRegistered(IBleManager bleManager, ICommandDispatcher commandDispatcher, ILoggerFactory loggerFactory);
    }
}
