using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Callano.Bas.Analytics.Apis.Common.Services;
using Callano.Bas.Analytics.Apis.Common.Validation;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Core.Enumerations;

namespace Callano.Bas.Analytics.Apis.DTOs.General
{
    /// <inheritdoc />
    /// <exception cref="ValidationException"></exception>
    [Serializable]
    public class Product : ValidatableObject
    {
        /// <inheritdoc />
        public Product(string implantModel, int implantId, List<ProductSpecification> specifications, bool isActive)
        {
            // The int id is converted to its decimal string before it is passed to the service, so
            // id 42 goes in as "42". The result must be exactly 64 characters long to pass the
            // Identifier rule below.
            Identifier = ObfuscateServiceSha256.Obfuscate(implantId.ToString());
            Code = implantModel;
            // ResolveProductName always takes Substring(4, 2), so implantModel must be non-null
            // and at least six characters long, or construction throws before any Unknown fallback
            // is reached.
            Name = ResolveProductName(Code).ToString();
            Type = ResolveProductType(Code).ToString();
            System = ResolveProductSystem(Code).ToString(); 
            Category = ResolveProductCategory(Code).ToString();
            // The null-conditional keeps a null list from throwing here. Specification is then
            // null, and the Required check rejects it when the object is validated.
            Specification = specifications?.AsReadOnly();
            IsActive = isActive;
        }

        /// <inheritdoc />
        public Product(string serialNumber, List<ProductSpecification> specifications, bool isActive)
        {
            Identifier = ObfuscateServiceSha256.Obfuscate(serialNumber);
            // Code is the first six characters of the serial number, so a serial shorter than six
            // characters throws ArgumentOutOfRangeException. For example, serial "3010131234"
            // gives Code "301013".
            Code = serialNumber.Substring(0, 6);
            Name = ResolveProductName(Code).ToString();
            Type = ResolveProductType(Code).ToString();
            System = ResolveProductSystem(Code).ToString();
            Category = ResolveProductCategory(Code).ToString();
            // This constructor calls AsReadOnly without a null check, so a null specifications
            // list throws NullReferenceException here instead of failing validation later.
            Specification = specifications.AsReadOnly();
            IsActive = isActive;            
        }

        #region Solution for Json Deserializer

        [ExcludeFromCodeCoverage]
        Product() { }

        #endregion

        /// <summary>
        /// Both bounds are 64, so only a value of exactly 64 characters passes; a null identifier
        /// is caught by Required.
        /// </summary>
        [Required(ErrorMessage = "Identifier is required.")]
        [StringLength(64, MinimumLength = 64, ErrorMessage = "Invalid identifier, (obfuscated using SHA256), " +
            "maximum string length 64 and minimum 64.")]
        public string Identifier { get; }

        [Required(ErrorMessage = "Product code is required, e.g. 301013, 301015, etc.")]
        [StringLength(30, MinimumLength = 4, ErrorMessage = "Invalid Code, maximum string length 30 and minimum 2.")]
        public string Code { get; }

        [Required(ErrorMessage = "Product name is required, e.g. Baha4, Baha5, etc.")]
        [StringLength(30, MinimumLength = 2, ErrorMessage = "Invalid Name, maximum string length 30 and minimum 2.")]
        public string Name { get; }

        [Required(ErrorMessage = "Product type is required, e.g. SP, SPU, Actuator, Implant.")]
        [StringLength(30, MinimumLength = 2, ErrorMessage = "Invalid Type, maximum string length 30 and minimum 2.")]
        public string Type { get; }

        [Required(ErrorMessage = "Product system is required, e.g. Baha5, OSI.")]
        [StringLength(20, MinimumLength = 2, ErrorMessage = "Invalid System, maximum string length 20 and minimum 2.")]
        public string System { get; }

        [Required(ErrorMessage = "Product category is required, e.g. Baha, CI, ATB.")]
        [StringLength(20, MinimumLength = 2, ErrorMessage = "Invalid Category , maximum string length 20 and minimum 2.")]
        public string Category { get; }

        /// <summary>
        /// The constructors store the List.AsReadOnly wrapper, which gives callers of this property
        /// no way to add or remove items.
        /// </summary>
        [Required]
        [ValidateCollection]
        [MustHaveElement(1, ErrorMessage = "Invalid Specification: At least one specification is required.")]
        public IEnumerable<ProductSpecification> Specification { get; }

        public bool IsActive { get; }

        /// <summary>        
        /// For internal use only.
        /// Method to categorise product code from serial number by using Coded Product Serial Number (CPSN) document.
        /// Corresponding Approved Document Numbers={ OQV-21000/12, OQV-21000/13, OQV-21000/14 }.
        /// </summary>
        static ProductNameType ResolveProductName(string productCode)
        {
            // Both slices are taken before any test runs, so a code shorter than six characters
            // throws here, even one that contains "OSI".
            var serialNumberStart = productCode.Substring(0, 1);
            var isType = productCode.Substring(4, 2);

            //  matching OSI product code
            if (productCode.Contains("OSI"))
            {
                // The "OSI" checks run before the first-character checks. The numbered substrings
                // are tried in the order 100, 200, 300, 400, and the first hit wins; for example,
                // "OSI300" misses 100 and 200 and returns the member for "300". A code that
                // contains "OSI" but none of these numbers falls through to the checks below.
                if (productCode.Contains("100"))
                    return ProductNameType.OsiKit;

                if (productCode.Contains("200"))
                    return ProductNameType.OsiAdapter;

                if (productCode.Contains("300"))
                    return ProductNameType.OsiPlacement;

                if (productCode.Contains("400"))
                    return ProductNameType.OsiPlacementSoundField;
            }

            //  Baha5
            if (serialNumberStart == "1")
            {
                // For a leading "1", only the slice at index 4 is used: "01" and "02" map to their
                // members, and any other pair returns Unknown at once.
                switch (isType)
                {                    
                    case "01":
                        return ProductNameType.Baha5;
                    case "02":
                        return ProductNameType.Baha5Power;
                    default:
                        return ProductNameType.Unknown;
                }
            }
            
            //  Baha4
            if (serialNumberStart == "3")
            {
                // For a leading "3", "301013" gives the slice "13" and returns its member; a slice
                // outside 10 to 15, 17 and 18 returns Unknown.
                switch (isType)
                {
                    case "17":
                        //  Baha4 Attract
                        return ProductNameType.Baha4Attract;
                    case "18":
                        return ProductNameType.SlimBand;
                    case "10":
                        //  Baha4 Divino
                        return ProductNameType.Baha4Divino;
                    case "11":
                        //  Baha4 Cordelle
                        return ProductNameType.Baha4Cordelle;
                    case "12":
                        //  Baha4 Gallant
                        return ProductNameType.Baha4Gallant;
                    case "13":
                        //  Baha4 Intenso
                        return ProductNameType.Baha4Intenso;
                    case "14":
                        //  Baha4 Aqua+ Cordelle
                        return ProductNameType.Baha4AquaPlusCordelle;
                    case "15":
                        //  Baha4 Dynamo
                        return ProductNameType.Baha4Dynamo;
                    default:
                        return ProductNameType.Unknown;
                }
            }

            // Reached for any first character other than "1" or "3" when no "OSI" rule matched.
            return ProductNameType.Unknown;
        }

        /// <summary>        
        /// For internal use only.
        /// Method to categorise product code from serial number by using Coded Product Serial Number (CPSN) document.
        /// Corresponding Approved Document Numbers={ OQV-21000/12, OQV-21000/13, OQV-21000/14 }.
        /// </summary>
        static ProductCategoryType ResolveProductCategory(string productCode)
        {
            var serialNumberStart = productCode.Substring(0, 1);

            // The order of tests matters. A code that starts with "1" and has "17" at index 1
            // returns before the "OSI" test. Other "1" codes go on to the "OSI", "3" and Unknown
            // checks.
            if (serialNumberStart == "1")
            {
                var productType = productCode.Substring(1, 2);
                if (productType == "17")
                    return ProductCategoryType.Attract;
            }

            //  matching OSI product code
            if (productCode.Contains("OSI"))
                return ProductCategoryType.Attract;

            if (serialNumberStart == "3")
            {
                var productType = productCode.Substring(4, 2);
                // The slice must be one of the eight listed pairs. For example, "301016" gives
                // "16", which is not in the list, so the method ends with Unknown.
                if (new[] { "10", "11", "12", "13", "14", "15", "17", "18" }.Any(x => productType == x))
                    return ProductCategoryType.Baha;
            }            

            return ProductCategoryType.Unknown;
        }

        /// <summary>        
        /// For internal use only.
        /// Method to categorise product type from serial number by using Coded Product Serial Number (CPSN) document.
        /// Corresponding Approved Document Numbers={ OQV-21000/12, OQV-21000/13, OQV-21000/14 }.
        /// </summary>
        static ProductType ResolveProductType(string productCode)
        {
            var serialNumberStart = productCode.Substring(0, 1);

            // The tests run in the same order as in ResolveProductCategory: the leading "1" with
            // "17", then "OSI", then the leading "3" branch, then Unknown.
            if (serialNumberStart == "1")
            {
                var productType = productCode.Substring(1, 2);
                if (productType == "17")
                    return ProductType.SoundProcessor;
            }            

            //  matching OSI product code
            if (productCode.Contains("OSI"))
                return ProductType.Implant;

            if (serialNumberStart == "3")
            {
                // Slice "14" maps to ProductType.Actuator, and the other seven listed slices map
                // to ProductType.SoundProcessor. For example, "301014" gives "14" and returns
                // Actuator.
                var productType = productCode.Substring(4, 2);
                //  programmable product
                switch (productType)
                {
                    case "10":
                    case "11":
                    case "12":
                    case "13":
                    case "15":
                    case "17":
                    case "18":
                        return ProductType.SoundProcessor;
                    case "14":
                        return ProductType.Actuator;
                }
            }

            // A leading "3" with an unlisted slice also ends here, because the switch has no
            // default.
            return ProductType.Unknown;
        }

        /// <summary>        
        /// For internal use only.
        /// Method to categorise product system from serial number by using Coded Product Serial Number (CPSN) document.
        /// Corresponding Approved Document Numbers={ OQV-21000/12, OQV-21000/13, OQV-21000/14 }.
        /// </summary>
        static ProductSystemType ResolveProductSystem(string productCode)
        {
            var serialNumberStart = productCode.Substring(0, 1);

            // The tests follow the same order as the other resolvers, so a "17" code starting with
            // "1" returns before any "OSI" match.
            if (serialNumberStart == "1")
            {
                var isSoftBand = productCode.Substring(1, 2);
                if (isSoftBand == "17")
                    return ProductSystemType.SlimBand;
            }            

            //  matching OSI product code
            if (productCode.Contains("OSI"))
                return ProductSystemType.Osi;

            if (serialNumberStart == "3")
            {
                // The slices form four groups: "10" and "11", "12" alone, "13", "14" and "15", and
                // "17" and "18". For example, "301015" gives "15", which returns the same system
                // as "13" and "14".
                var productType = productCode.Substring(4, 2);                
                //  programmable product
                switch (productType)
                {                    
                    case "10":
                    case "11":                        
                        return ProductSystemType.Baha4;
                    case "12":
                        return ProductSystemType.Baha4Gallant;
                    case "13":                    
                    case "15":                    
                    case "14":
                        return ProductSystemType.Baha4Intenso;
                    case "17":                    
                    case "18":
                        return ProductSystemType.Baha4Attract;                    
                }
            }

            // Unmatched slices end here because the switch has no default.
            return ProductSystemType.Unknown;
        }
    }
}
