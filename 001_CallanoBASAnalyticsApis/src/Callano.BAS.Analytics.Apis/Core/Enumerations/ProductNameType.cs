namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Product names resolved from the product code of a serial number.</summary>
    public enum ProductNameType
    {
        Unknown,
        OsiKit,
        OsiAdapter,
        OsiPlacement,
        OsiPlacementSoundField,
        Baha5,
        Baha5Power,
        Baha4Attract,
        SlimBand,
        Baha4Divino,
        Baha4Cordelle,
        Baha4Gallant,
        Baha4Intenso,
        Baha4AquaPlusCordelle,
        Baha4Dynamo
    }
}
