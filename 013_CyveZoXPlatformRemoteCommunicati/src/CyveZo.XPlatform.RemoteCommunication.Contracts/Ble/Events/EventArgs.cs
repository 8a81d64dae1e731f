/*
 * Event argument types for Bluetooth LE events: characteristic data, disconnection, MTU and name
 * changes, connection state, connection parameters, packet lengths, signal strength, scan results,
 * and manager and scan state. Each type takes all its values in its constructor and exposes them
 * through get-only properties, so a handler cannot reassign them.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    /// <summary>
    /// Pairs the notifying characteristic with the received bytes; Data is typed read-only, so
    /// handlers cannot change the bytes through it. IndicationReceivedEventArgs has the same shape
    /// for indications.
    /// </summary>
    public class NotificationReceivedEventArgs : EventArgs
    {
        public NotificationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IBleCharacteristic Characteristic { get; }

        public IReadOnlyCollection<byte> Data { get; }
    }

    public class IndicationReceivedEventArgs : EventArgs
    {
        public IndicationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IBleCharacteristic Characteristic { get; }

        public IReadOnlyCollection<byte> Data { get; }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// The reason is an integer passed through as given; nothing here maps it to a meaning.
        /// </summary>
        public DisconnectedEventArgs(int reason)
        {
            Reason = reason;
        }

        public int Reason { get; }
    }

    public class MtuSizeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the sizes before and after the change, so a handler can compare the two.
        /// </summary>
        public MtuSizeChangedEventArgs(int oldMtuSize, int mtuSize)
        {
            OldMtuSize = oldMtuSize;
            MtuSize = mtuSize;
        }

        public int OldMtuSize { get; }

        public int MtuSize { get; }
    }

    public class NameChangedEventArgs : EventArgs
    {
        public NameChangedEventArgs(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }

    public class StateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Old state first, then the new one, for example OldState Connecting and NewState
        /// Connected.
        /// </summary>
        public StateChangeEventArgs(DeviceState oldState, DeviceState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public DeviceState OldState { get; }

        public DeviceState NewState { get; }
    }

    public class ConnectionParametersUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The parameter order is latency, maximum interval, minimum interval, timeout. The maximum
        /// comes before the minimum, so positional callers must not swap the two intervals. The Ms
        /// suffix marks milliseconds.
        /// </summary>
        public ConnectionParametersUpdateEventArgs(int latency, int maxConnectionIntervalMs, int minConnectionIntervalMs, int supervisionTimeoutMs)
        {
            Latency = latency;
            MaxConnectionIntervalMs = maxConnectionIntervalMs;
            MinConnectionIntervalMs = minConnectionIntervalMs;
            SupervisionTimeoutMs = supervisionTimeoutMs;
        }

        public int Latency { get; }

        public int MaxConnectionIntervalMs { get; }

        public int MinConnectionIntervalMs { get; }

        public int SupervisionTimeoutMs { get; }
    }

    public class PacketLengthUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Receive limit first, then transmit; both are counted in octets.
        /// </summary>
        public PacketLengthUpdateEventArgs(int maxRxOctets, int maxTxOctets)
        {
            MaxRxOctets = maxRxOctets;
            MaxTxOctets = maxTxOctets;
        }

        public int MaxRxOctets { get; }

        public int MaxTxOctets { get; }
    }

    public class SignalStrengthChangedEventArgs : EventArgs
    {
        public SignalStrengthChangedEventArgs(SignalStrength signalStrength)
        {
            SignalStrength = signalStrength;
        }

        public SignalStrength SignalStrength { get; }
    }

    public class DeviceUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// When added is false, the device was reported earlier in the scan and this event carries
        /// an update to it.
        /// </summary>
        public DeviceUpdateEventArgs(IBleDevice device, bool added)
        {
            Device = device;
            Added = added;
        }

        public IBleDevice Device { get; }

        /// <summary>
        /// True when the device was found for the first time in this scan.
        /// </summary>
        public bool Added { get; }
    }

    public class BleManagerStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Old state first, then new, as in StateChangeEventArgs.
        /// </summary>
        public BleManagerStateChangeEventArgs(BleManagerState oldState, BleManagerState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public BleManagerState OldState { get; }

        public BleManagerState NewState { get; }
    }

    public class ScanStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the scan state after the change; the previous state is not included.
        /// </summary>
        public ScanStateChangedEventArgs(ScanState state)
        {
            State = state;
        }

        public ScanState State { get; }
    }
}
