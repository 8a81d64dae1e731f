// Stand-in for Android.Net.Uri (Mono.Android): a URI built from its parts, as the app names another app's screen
// ("package:<name>"), read back as its text.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string Scheme { get; private set; }

        public string SchemeSpecificPart { get; private set; }

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + System.Uri.EscapeDataString(ssp) + (fragment == null ? "" : "#" + System.Uri.EscapeDataString(fragment)))
            {
                Scheme = scheme,
                SchemeSpecificPart = ssp
            };

        public static Uri Parse(string text)
        {
            var colon = text.IndexOf(':');
            return new Uri(text) { Scheme = colon < 0 ? null : text.Substring(0, colon), SchemeSpecificPart = colon < 0 ? text : text.Substring(colon + 1) };
        }

        public override string ToString() => _text;
    }
}
