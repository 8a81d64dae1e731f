namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Brand of a hearing instrument, as its advertisement codes it.
    /// </summary>
    public enum Brand : byte
    {
        NotSet = 0
    }
}
