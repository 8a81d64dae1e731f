using SmartApp.Core.Attributes;

namespace SmartApp.Core.Enumerations
{
    /// <summary>
    /// Enumerates the possible sound processor product models.
    /// Note: Please update the <see cref="SmartApp.Core.Managers.ProductModelManager.ModelLookUpTable"/> if add a new product model is added.
    /// </summary>
    public enum ProductModel
    {
        [ProductInformation("", "")]
        Unknown,

        [ProductInformation("Demo", "Demo")]
        Demo,

        [ProductInformation("017", "01")]
        Baha6,

        [ProductInformation("018", "01")]
        Baha6P
    }
}
