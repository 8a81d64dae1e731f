namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Product categories resolved from the product code of a serial number.</summary>
    public enum ProductCategoryType
    {
        Unknown,
        Attract,
        Baha
    }
}
