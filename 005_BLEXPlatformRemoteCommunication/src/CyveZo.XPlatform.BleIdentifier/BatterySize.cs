namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Battery of a hearing instrument model; the number is the size as device names write it.
    /// </summary>
    public enum BatterySize
    {
        Unknown = 0,
        Size10A,
        Size13,
        Size312,
        Size675,
        ReChargable,
        Rechargeble = ReChargable,
    }
}
