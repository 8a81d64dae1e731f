/*
 * Maps each listed algorithm package value to a product platform and throws for any other value.
 */
using CyveZo.XPlatform.BleIdentifier;
using System;

namespace Model
{
    public static class AlgoPackageExtension
    {
        public static ProductInformationPlatform ToProductInformationPlatform(this AlgoPackage type)
        {
            switch (type)
            {
                case AlgoPackage.P4:
                    return ProductInformationPlatform.Palpatine6;
                case AlgoPackage.DK:
                    return ProductInformationPlatform.Dooku1;
                case AlgoPackage.DKII:
                    return ProductInformationPlatform.Dooku2;
                case AlgoPackage.DKIII:
                    return ProductInformationPlatform.Dooku3;
                // Shares Dooku2 with DKII, so the two packages cannot be told apart from the
                // result.
                case AlgoPackage.DK_UHP:
                    return ProductInformationPlatform.Dooku2;
                // Unlisted packages throw NotImplementedException with the package name as the
                // message.
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }
    }
}
