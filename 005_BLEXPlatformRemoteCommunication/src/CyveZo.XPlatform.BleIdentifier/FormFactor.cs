namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// How a hearing instrument model is worn; the names are the form factor tokens of device names.
    /// </summary>
    public enum FormFactor
    {
        Unknown = 0,
        BTE,
        RIE,
        ITE,
        ITC,
        CIC,
        IIC
    }
}
