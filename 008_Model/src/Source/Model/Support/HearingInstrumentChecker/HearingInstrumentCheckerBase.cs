/*
 * Decides whether a connected hearing instrument is accepted, and whether advanced features apply
 * to it, by comparing its product info with the Connectivity data loaded into
 * HearingInstrumentCheckerJSON. HearingInstrumentInfo and that static data must both be set before
 * any check runs, or the property reads throw. IsHearingInstrumentSupported combines the platform,
 * brand, price-point, label and model-number checks. The feature checks reuse the platform and
 * price-point checks and add hard-coded lists.
 */
using System.Collections.Generic;
using System.Linq;
using Common;

namespace Model
{
    public class HearingInstrumentCheckerBase
    {
        public HearingInstrumentInfo HearingInstrumentInfo { get; set; }

        /// <summary>
        /// This is virtual, so a subclass can supply other data. By default it reads the shared
        /// static instance on each access, so a reload applies from the next check onward.
        /// </summary>
        protected virtual Connectivity HearingInstrumentCheckerData
        {
            get => HearingInstrumentCheckerJSON.HearingInstrumentCheckerData;
        }

        public bool IsHearingInstrumentSupported()
        {
            // Only one of the two label checks applies: private-label instruments use the
            // private-label rules, and all others use the native-brand flag.
            bool isBrandOrPrivateLabelSupported = HearingInstrumentInfo.IsPrivateLabel() ? IsPrivateLabelHIsSupported() : IsNativeBrandHIsSupported();

            // All five conditions must hold, and evaluation stops at the first false one. For
            // example, an unlisted platform returns false before the brand is examined.
            return IsPlatformSupported() && IsBrandSupported()
                   && IsPricePointSupported() && isBrandOrPrivateLabelSupported && IsModelNumberValid() ;
        }

        /// <summary>
        /// An empty configured platform list rejects every instrument.
        /// </summary>
        public bool IsPlatformSupported()
        {
            var supportedPlatformList = HearingInstrumentCheckerData.ProductInformationPlatform;
            var instrumentPlatform = HearingInstrumentInfo.ProductInfo.Platform;

            return supportedPlatformList.Contains(instrumentPlatform);
        }

        public bool IsBrandSupported()
        {
            ProductInformationBrand brand = HearingInstrumentCheckerData.ProductInformationBrand;

            if (brand == ProductInformationBrand.None)
            {
                return true;
            }

            return HearingInstrumentInfo.ProductInfo.Brand == brand;
        }

        public bool IsPricePointSupported()
        {
            ProductInformationPricePoint instrumentPricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;
            List<ProductInformationPricePoint> supportedPricePointList = HearingInstrumentCheckerData.ProductInformationPricePoint;

            // This is checked first, so a None entry also accepts the Palpatine4 case below.
            if (supportedPricePointList.Contains(ProductInformationPricePoint.None))
            {
                return true;
            }

            // For Palpatine4 basic-segment instruments, the configured list is ignored and the
            // instrument's ExtensionRefB flag alone decides.
            if (HearingInstrumentInfo.ProductInfo.Platform == ProductInformationPlatform.Palpatine4
                && instrumentPricePoint == ProductInformationPricePoint.BasicSegment
            )
            {
                return HearingInstrumentInfo.ProductInfo.ExtensionRefB;
            }

            return supportedPricePointList.Contains(instrumentPricePoint);
        }

        protected bool IsNativeBrandHIsSupported()
        {
            bool isNativeBrandHIsSupported = HearingInstrumentCheckerData.IsNativeBrandHIsSupported;

            return isNativeBrandHIsSupported;
        }

        /// <summary>
        /// Passes when private labels are allowed in general, when no ids are configured, or when
        /// the instrument's id matches one. For example, with ids [3, 7], an instrument with id 7
        /// passes and one with id 5 fails.
        /// </summary>
        protected bool IsPrivateLabelHIsSupported()
        {
            bool isPrivateLabelHIsSupported = HearingInstrumentCheckerData.IsPrivateLabelHIsSupported;

            if (isPrivateLabelHIsSupported)
            {
                return true;
            }

            var allowedPrivateLabelIds = HearingInstrumentCheckerData.AllowedPrivateLabelId;

            if (allowedPrivateLabelIds.Count == 0)
            {
                return true;
            }

            foreach (int allowedPrivateLabelId in allowedPrivateLabelIds)
            {
                if (HearingInstrumentInfo.PrivateLabelId == allowedPrivateLabelId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires the platform to be on the hard-coded advanced-features list and on the
        /// configured list, both price-point rules to pass, and the instrument not to be a Sola
        /// instrument.
        /// </summary>
        public bool IsSoundEnhancerSupported()
        {
            var sanityCheck =
                DefaultAdvancedFeaturesPlatformCheck() && IsPlatformSupported()
                && DefaultSoundEnhancerPricePointCheck() && IsPricePointSupported();

            return sanityCheck && !IsSolaInstrument();
        }

        /// <summary>
        /// Same as the sound-enhancer check, but without the TopSegment price-point rule.
        /// </summary>
        public bool IsTinnitusManagerSupported()
        {
            var sanityCheck =
                DefaultAdvancedFeaturesPlatformCheck() && IsPlatformSupported()
                && IsPricePointSupported();

            return sanityCheck && !IsSolaInstrument();
        }

        protected bool DefaultAdvancedFeaturesPlatformCheck()
        {

            // An instrument that fails its own sanity check gets no advanced features.
            if (!HearingInstrumentInfo.SanityCheck())
            {
                return false;
            }

            var instrumentPlatform = HearingInstrumentInfo.ProductInfo.Platform;

            return AdvancedFeaturesPlatformList.Contains(instrumentPlatform);
        }

        protected bool DefaultSoundEnhancerPricePointCheck()
        {
            ProductInformationPricePoint instrumentPricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;
            List<ProductInformationPricePoint> supportedPricePointList = HearingInstrumentCheckerData.ProductInformationPricePoint;

            // OTC form-factor instruments skip the price-point rule entirely.
            if (HearingInstrumentInfo.ProductInfo.FormFactor == ProductInformationFormFactor.OTC)
            {
                return true;
            }

            // Both the configuration and the instrument must include TopSegment. For example, a
            // PlusSegment instrument fails even when PlusSegment is configured.
            return supportedPricePointList.Contains(soundEnhancerPricePoint)
                   && instrumentPricePoint == soundEnhancerPricePoint;
        }

        /// <summary>
        /// True only for Palpatine5 KeyAccountRegular instruments whose model number starts with
        /// "so" in any case, such as "SO-123".
        /// </summary>
        public bool IsSolaInstrument()
        {
            if (HearingInstrumentInfo.ProductInfo.Platform == ProductInformationPlatform.Palpatine5)
            {
                if (HearingInstrumentInfo.ProductInfo.PricePointFamily == ProductInformationPricePointFamily.KeyAccountRegular)
                {
                    return HearingInstrumentInfo.ModelNumber.ToLower().StartsWith("so", System.StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        [System.Obsolete("Until further notice from marketing")]
        protected bool DefaultTinnitusManagerPricePointCheck()
        {
            ProductInformationPricePoint instrumentPricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;

            return TinitusPricePointList.Contains(instrumentPricePoint);
        }

        /// <summary>
        /// A null or empty model number counts as valid. Otherwise "ABC-XA" and "abc-xa" are both
        /// rejected, and any other ending is accepted.
        /// </summary>
        public bool IsModelNumberValid()
        {
            bool isValid = true;
            
            //deny anything that has a name suffix of "-xA"
            if (!string.IsNullOrEmpty(this.HearingInstrumentInfo.ModelNumber))
            {
                isValid = this.HearingInstrumentInfo.ModelNumber.EndsWith("-xa", System.StringComparison.OrdinalIgnoreCase)?false:true;
            }

            return isValid;
        }
        
        [System.Obsolete("Until further notice from marketing")]
        private readonly List<ProductInformationPricePoint> TinitusPricePointList =
            new List<ProductInformationPricePoint>()
            {
                ProductInformationPricePoint.TopSegment,
                ProductInformationPricePoint.PlusSegment,
                ProductInformationPricePoint.BasicSegment,
                ProductInformationPricePoint.BasicTop,
                ProductInformationPricePoint.BasicPlus,
                ProductInformationPricePoint.BasicLow,
                ProductInformationPricePoint.BasicBudget
            };

        /// <summary>
        /// The one price point at which the sound enhancer is offered for non-OTC instruments.
        /// </summary>
        private const ProductInformationPricePoint soundEnhancerPricePoint = ProductInformationPricePoint.TopSegment;

        /// <summary>
        /// Platforms eligible for advanced features, checked in addition to the configured platform
        /// list.
        /// </summary>
        private readonly List<ProductInformationPlatform> AdvancedFeaturesPlatformList =
            new List<ProductInformationPlatform>()
            {
                ProductInformationPlatform.Palpatine5, ProductInformationPlatform.Palpatine6,
                ProductInformationPlatform.Dooku1, ProductInformationPlatform.Dooku2,
                ProductInformationPlatform.Dooku3
            };
    }
}
