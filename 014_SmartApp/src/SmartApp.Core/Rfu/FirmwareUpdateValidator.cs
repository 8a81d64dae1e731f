/*
 * Static checks that decide whether an update bundle's firmware fits a sound processor: version
 * order, country approval, an allowed list of current versions, the serial-number prefix and the
 * hardware match. The version and country checks return false on an unparsable version or an empty
 * country, and the serial check returns false on a null serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Transform.Parsers;

namespace SmartApp.Core.Rfu
{
    /// <summary>
    /// Whether the firmware of an update bundle is for a given sound processor. A sound processor's serial number starts
    /// with its company identifier, product model and product type (see <see cref="Enumerations.ProductModel"/>).
    /// </summary>
    internal static class FirmwareUpdateValidator
    {
        public static bool IsGreaterThan(string firmwareVersion, string otherFirmwareVersion)
        {
            // If either string fails to parse, the result is false, so an unreadable version never
            // counts as newer. Equal versions are also false.
            return DeviceFirmwareVersionParser.TryParseFirmwareVersionString(firmwareVersion, out var version)
                && DeviceFirmwareVersionParser.TryParseFirmwareVersionString(otherFirmwareVersion, out var otherVersion)
                && version > otherVersion;
        }

        public static bool IsAvailableForCountry(string country, IEnumerable<string> approvedCountries)
        {
            // Countries compare ignoring case, so "de" matches "DE".
            return !string.IsNullOrEmpty(country) && approvedCountries.Contains(country, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsAmongUpdateableVersions(string firmwareVersion, IEnumerable<string> updateableFirmwareVersions)
        {
            return updateableFirmwareVersions.Contains(firmwareVersion);
        }

        public static bool IsBundleInformationCompatible(string companyIdentifier, string productType, string productModel, string serialNumber)
        {
            // The prefix is company identifier, then model, then type (not the parameter order),
            // compared case-sensitively. For example, "AB" + "12" + "X" must begin the serial.
            return serialNumber != null && serialNumber.StartsWith(companyIdentifier + productModel + productType, StringComparison.Ordinal);
        }

        public static bool IsHardwareVersionCompatible(string hardwarePlatform, string hardwareVersion)
        {
            // The two strings compare whole, ignoring case.
            return string.Equals(hardwarePlatform, hardwareVersion, StringComparison.OrdinalIgnoreCase);
        }
    }
}
