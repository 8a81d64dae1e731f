/*
 * Lenient string conversions for enum parsing, a Base64 check and nullable date parsing. Bad input
 * returns default, false or null instead of throwing.
 */
using System;

namespace SmartApp.Core.Extensions
{
    public static class StringExtensions
    {
        public static T ToEnum<T>(this string source)
        {
            // Only a non-enum T throws; every other failure falls back to default.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Destination type is not enum.");
            }

            if (string.IsNullOrEmpty(source))
            {
                return default;
            }

            try
            {
                // Case-insensitive, so "red" matches Red. Numeric text such as "7" also parses
                // even if no member has that value.
                return (T)Enum.Parse(typeof(T), source, true);
            }
            catch
            {
                return default;
            }
        }

        public static bool IsBase64(this string base64String)
        {
            // The length check rejects impossible lengths before decoding; for example, "abc"
            // (length 3) returns false at once.
            if (string.IsNullOrEmpty(base64String) || base64String.Length % 4 != 0)
            {
                return false;
            }

            try
            {
                Convert.FromBase64String(base64String);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static DateTime? ToNullableDate(this string dateString)
        {
            // Null or whitespace-only input, e.g. "  ", returns null.
            if (string.IsNullOrEmpty((dateString ?? "").Trim()))
            {
                return null;
            }

            // Parsing uses the current culture.
            return DateTime.TryParse(dateString, out var result) ? result : (DateTime?)null;
        }
    }
}
