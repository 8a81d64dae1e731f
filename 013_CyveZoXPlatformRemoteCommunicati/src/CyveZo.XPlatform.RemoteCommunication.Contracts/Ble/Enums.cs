using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    [Flags]
    public enum CharProperties
    {
        None = 0,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }

    public enum BleManagerState
    {
        Off,
        On
    }

    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public enum SignalStrength
    {
        Weak,
        Medium,
        Strong
    }

    /// <summary>
    /// Kind of scan the Central asks for; passed on to the <see cref="IBleManager"/> as it is.
    /// </summary>
    public enum ScanType
    {
    }

    public enum ScanState
    {
        Stopped,
        Scanning
    }
}
