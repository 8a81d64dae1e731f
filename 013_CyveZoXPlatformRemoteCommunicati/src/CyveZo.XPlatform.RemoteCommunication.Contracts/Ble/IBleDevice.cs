/*
 * Declares one remote BLE device. It exposes the device's identity, link figures such as MTU and
 * RSSI, its connection state and discovered services, and the events that report changes to these.
 * It also declares asynchronous operations to connect, discover services and tune the link. Each
 * device points back to the IBleManager that holds it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleDevice
    {
        Guid DeviceId { get; }

        int MtuSize { get; }

        int Rssi { get; }

        string Name { get; }

        DeviceState State { get; }

        IReadOnlyList<IBleService> Services { get; }

        IBleManager BleManager { get; }

        SignalStrength SignalStrength { get; }

        event EventHandler<DisconnectedEventArgs> Disconnected;

        event EventHandler<MtuSizeChangedEventArgs> MtuSizeChanged;

        event EventHandler<NameChangedEventArgs> NameChanged;

        event EventHandler<StateChangeEventArgs> StateChanged;

        event EventHandler<ConnectionParametersUpdateEventArgs> ConnectionParameterUpdate;

        event EventHandler<PacketLengthUpdateEventArgs> PacketLengthUpdate;

        event EventHandler<SignalStrengthChangedEventArgs> SignalStrengthChanged;

        Task Connect(CancellationToken token);

        Task Disconnect();

        /// <summary>
        /// Because the argument is a params array, a caller may pass any number of service UUIDs,
        /// including none.
        /// </summary>
        Task<IEnumerable<IBleService>> DiscoverServices(params Uuid[] uuid);

        Task ForgetServices();

        Task<int> NegotiateMtu();

        Task UpdatePacketLength(int requestedLength);
    }
}
