namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Brand of a hearing instrument, as its advertisement codes it.
    /// </summary>
    public enum Brand : byte
    {
        NotSet = 0,
        CyveZo = 1,
        Obrirex = 2,
        Fenvora = 3,
        CallanoCBAS = 4,
        CallanoCIL = 5,
        Fenlario = 6,
        BeMore = 7
    }
}
