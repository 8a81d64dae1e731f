namespace CyveZo.Messages.HI.Program
{
    /// <summary>
    /// Environment ids of the manual programs of P4/P5 instruments of the CyveZo brand.
    /// </summary>
    public enum HIP4P5CyveZoEnvironmentId : uint
    {
        HA1 = 1,
        HA2,
        HA3,
        CR1,
        CR2,
        C1,
        C2,
        Music,
        Comfort,
        Wind,
        Speech,
        HA3Silk,
        HA2Silk
    }

    /// <summary>
    /// Environment ids of the manual programs of P4/P5 instruments of the Obrirex brand.
    /// </summary>
    public enum HIP4P5ObrirexEnvironmentId : uint
    {
        HA1 = 1,
        HA2,
        CR1,
        CR2,
        CR3,
        C1,
        C2,
        Wind,
        Music,
        Comfort
    }
}
