using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyveZo.XPlatform.Transform.Parsers
{
    public static class DeviceFirmwareVersionParser
    {
        // "1.2.3", also behind a prefix ("v1.2.3", "FW 1.2.3.4")
        private static readonly Regex DottedVersion = new Regex(@"(\d+)(\.\d+){1,3}");

        // "D2C09010101": letters and digits, the version being the trailing digits in pairs (9.1.1.1)
        private static readonly Regex CompactVersion = new Regex(@"[A-Za-z]((?:\d\d){2,4})$");

        /// <summary>
        /// Reads the version from a firmware revision string as the Device Information service gives it
        /// (trailing NULs and blanks are ignored).
        /// </summary>
        public static bool TryParseFirmwareVersionString(string firmwareVersion, out Version version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(firmwareVersion))
            {
                return false;
            }

            var text = firmwareVersion.TrimEnd('\0', ' ', '\r', '\n');
            var dotted = DottedVersion.Match(text);
            if (dotted.Success)
            {
                return Version.TryParse(dotted.Value, out version);
            }

            var compact = CompactVersion.Match(text);
            if (compact.Success)
            {
                var digits = compact.Groups[1].Value;
                var parts = Enumerable.Range(0, digits.Length / 2).Select(i => digits.Substring(i * 2, 2));
                return Version.TryParse(string.Join(".", parts), out version);
            }

            return false;
        }
    }
}
