// Stand-in for Android's Java.Util.Locale (Mono.Android): a language and a country, written "en_US" as Java writes it.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = language ?? string.Empty;
            Country = country ?? string.Empty;
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>The locale of the culture this program runs in (en_US when that culture names no country).</summary>
        internal static Locale Current()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var region = new RegionInfo(culture.Name);
                return new Locale(culture.TwoLetterISOLanguageName, region.TwoLetterISORegionName);
            }
            catch (System.ArgumentException)
            {
                return new Locale("en", "US");
            }
        }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
