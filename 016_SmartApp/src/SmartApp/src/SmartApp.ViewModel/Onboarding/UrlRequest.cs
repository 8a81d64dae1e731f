/*
 * Immutable holder of a request URL's scheme, host, fragment, full URL and encoded query;
 * InterceptedRequest classifies a request from its fragment, URL and query.
 */
namespace SmartApp.ViewModel.Onboarding
{
    public class UrlRequest
    {
        public UrlRequest(string scheme, string host, string fragment, string url, string encodedQuery)
        {
            Scheme = scheme;
            Host = host;
            Fragment = fragment;
            Url = url;
            EncodedQuery = encodedQuery;
        }

        public string Scheme { get; }
        public string Host { get; }
        public string Fragment { get; }
        public string Url { get; }

        public string EncodedQuery { get; }
    }
}
