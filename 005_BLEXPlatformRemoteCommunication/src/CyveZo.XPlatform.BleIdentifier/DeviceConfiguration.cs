namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Receiver configuration of a hearing instrument, as its advertisement codes it (less one).
    /// </summary>
    public enum DeviceConfiguration : byte
    {
        NoNFC = 0
    }
}
