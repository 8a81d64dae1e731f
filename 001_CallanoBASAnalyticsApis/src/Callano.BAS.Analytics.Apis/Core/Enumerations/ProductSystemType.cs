namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Product systems resolved from the product code of a serial number.</summary>
    public enum ProductSystemType
    {
        Unknown,
        SlimBand,
        Osi,
        Baha4,
        Baha4Gallant,
        Baha4Intenso,
        Baha4Attract
    }
}
