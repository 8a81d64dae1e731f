// Stand-in for Android.Telephony.TelephonyManager (Mono.Android): the phone's SIM card. The stand-in phone's SIM is from
// the country of the culture this program runs in (lower case, as Android gives it); a test may take it out ("").
namespace Android.Telephony
{
    public sealed class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager()
        {
        }

        /// <summary>Settable in the stand-in only.</summary>
        public string SimCountryIso { get; set; } = Java.Util.Locale.Current().Country.ToLowerInvariant();
    }
}
