using System.ComponentModel.DataAnnotations;

namespace Callano.Bas.Analytics.Apis.Core.Enumerations
{
    /// <summary>Kinds of product specification; Unknown is refused by validation.</summary>
    public enum ProductSpecificationType
    {
        Unknown,
        [Display(Description = "Firmware version of the product.")]
        FirmwareVersion
    }
}
