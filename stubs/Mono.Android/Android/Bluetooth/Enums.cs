// Stand-in for the Android.Bluetooth enums (Mono.Android), with the values Android gives them.
using System;

namespace Android.Bluetooth
{
    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        InsufficientAuthentication = 5,
        RequestNotSupported = 6,
        ConnectionTimeout = 8,
        Error = 133,
        Failure = 257
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum ProfileType
    {
        Gatt = 7
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    [Flags]
    public enum GattProperty
    {
        Broadcast = 0x01,
        Read = 0x02,
        WriteNoResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20
    }

    public enum BluetoothTransports
    {
        Le = 2
    }

    /// <summary>
    /// Android also has TurningOn (11) and TurningOff (13), which this stub lacks.
    /// </summary>
    public enum State
    {
        Off = 10,
        On = 12
    }
}
