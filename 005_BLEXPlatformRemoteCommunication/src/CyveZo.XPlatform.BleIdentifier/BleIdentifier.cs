using System.Collections.Generic;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Names a hearing instrument model from the product id and brand it reports, in the device name format the
    /// model parses (Model.ProductInformation): "brand.platform.pricepoint.model[configuration]", e.g.
    /// "BT.P6.Top.BeRIE312DWHO". The model part is project, form factor, battery size, microphones and wireless;
    /// the configuration is the receiver/calibration token of <see cref="CalibrationPowerlevel"/>.
    /// </summary>
    public class BleIdentifier
    {
        private sealed class Product
        {
            public string Platform, PricePoint, Project, Microphones, Wireless, Revision;
            public FormFactor FormFactor;
            public BatterySize BatterySize;
        }

        // The models this app knows by product id; an unknown id gives a name with the brand only.
        private static readonly Dictionary<int, Product> Products = new Dictionary<int, Product>
        {
            [1234] = new Product { Platform = "P6", PricePoint = "Top", Project = "Be", FormFactor = FormFactor.RIE,
                                   BatterySize = BatterySize.Size312, Microphones = "D", Wireless = "W", Revision = "0.0" },
            [1235] = new Product { Platform = "D1", PricePoint = "Top", Project = "Lo", FormFactor = FormFactor.RIE,
                                   BatterySize = BatterySize.ReChargable, Microphones = "D", Wireless = "W", Revision = "0.0" },
        };

        private static readonly Product UnknownProduct = new Product
        {
            Platform = "", PricePoint = "", Project = "", Microphones = "", Wireless = "", Revision = "0.0"
        };

        private static readonly string[] ConfigurationTokens = { "HC", "HO", "NC", "NO", "LC", "LO", "EC", "EO" };

        private readonly Brand _brand;
        private readonly Product _product;

        public BleIdentifier() : this(0, Brand.NotSet)
        {
        }

        public BleIdentifier(int productId, Brand brand)
        {
            _brand = brand;
            _product = Products.TryGetValue(productId, out var product) ? product : UnknownProduct;
        }

        public DeviceConfiguration CalibrationPowerlevel { get; set; }

        public BatterySize BatterySize => _product.BatterySize;

        public FormFactor FormFactor => _product.FormFactor;

        public static string GetDeviceName(int productId, Brand brand)
        {
            return new BleIdentifier(productId, brand).ToDeviceNameWithBrandInfo();
        }

        /// <summary>The model and configuration part alone, e.g. "BeRIE312DWHO".</summary>
        public string ToDeviceName()
        {
            return ModelName() + ConfigurationToken();
        }

        /// <summary>The full device name, e.g. "BT.P6.Top.BeRIE312DWHO".</summary>
        public string ToDeviceNameWithBrandInfo()
        {
            return BrandAndPlatform() + ToDeviceName();
        }

        /// <summary>
        /// The device name with the model revision in place of the configuration, e.g. "BT.P6.Top.BeRIE312DW.0.0";
        /// the revision is always the last four characters, so a caller can put a configuration token before it.
        /// </summary>
        public string ToDeviceNameWithBrandAndVersionInfo()
        {
            return BrandAndPlatform() + ModelName() + "." + _product.Revision;
        }

        private string BrandAndPlatform()
        {
            return $"{BrandCode(_brand)}.{_product.Platform}.{_product.PricePoint}.";
        }

        private string ModelName()
        {
            return _product.Project + FormFactorToken(_product.FormFactor) + BatteryToken(_product.BatterySize)
                   + _product.Microphones + _product.Wireless;
        }

        private string ConfigurationToken()
        {
            var index = (int)CalibrationPowerlevel;
            return index < ConfigurationTokens.Length ? ConfigurationTokens[index] : "";
        }

        private static string FormFactorToken(FormFactor formFactor)
        {
            return formFactor == FormFactor.Unknown ? "" : formFactor.ToString();
        }

        private static string BatteryToken(BatterySize batterySize)
        {
            switch (batterySize)
            {
                case BatterySize.Size10A: return "10A";
                case BatterySize.Size13: return "13";
                case BatterySize.Size312: return "312";
                case BatterySize.Size675: return "675";
                case BatterySize.ReChargable: return "45";
                default: return "";
            }
        }

        private static string BrandCode(Brand brand)
        {
            switch (brand)
            {
                case Brand.CyveZo: return "RS";
                case Brand.Obrirex: return "BT";
                case Brand.Fenvora: return "IN";
                case Brand.CallanoCBAS: return "CB";
                case Brand.CallanoCIL: return "CI";
                case Brand.Fenlario: return "JB";
                case Brand.BeMore: return "BM";
                default: return "";
            }
        }
    }
}
