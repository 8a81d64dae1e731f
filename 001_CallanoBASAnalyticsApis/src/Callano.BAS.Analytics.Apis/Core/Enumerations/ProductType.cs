namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Product types resolved from the product code of a serial number.</summary>
    public enum ProductType
    {
        Unknown,
        SoundProcessor,
        Implant,
        Actuator
    }
}
