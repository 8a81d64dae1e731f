namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Receiver configuration of a hearing instrument, as its advertisement codes it (less one).
    /// </summary>
    public enum DeviceConfiguration : byte
    {
        NoNFC = 0,
        HighOpen = 1,
        NormalClosed = 2,
        NormalOpen = 3,
        LowClosed = 4,
        LowOpen = 5,
        ExtendedClosed = 6,
        ExtendedOpen = 7
    }
}
