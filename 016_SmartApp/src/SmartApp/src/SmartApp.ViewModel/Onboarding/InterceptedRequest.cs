/*
 * Classifies an incoming URL request. It copies the fragment and URL, and takes the text after a
 * leading "url=" in the encoded query as the redirect target. The request is marked as account
 * creation only when there is no query and no fragment but the URL is non-empty; every other
 * combination is Unknown.
 */
using SmartApp.Core;
using SmartApp.Core.Interfaces;
using MvvmCross;

namespace SmartApp.ViewModel.Onboarding
{
    public class InterceptedRequest
    {
        public InterceptedRequest(UrlRequest urlRequest)
        {
            var featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();

            Fragment = urlRequest.Fragment;
            Url = urlRequest.Url;

            if (urlRequest.EncodedQuery != null && urlRequest.EncodedQuery.StartsWith("url="))
            {
                // Skips the four characters of "url=", so "url=abc" gives "abc".
                RedirectUrl = urlRequest.EncodedQuery.Substring(4);
            }

            if (urlRequest.EncodedQuery == null && urlRequest.Fragment == null && string.IsNullOrEmpty(urlRequest.Url) == false)
                Type = RequestType.AccountCreationRequest;
            else
                Type = RequestType.Unknown;
        }

        public RequestType Type { get; }
        public string Fragment { get; }
        public string Url { get; }
        public string RedirectUrl { get; }
    }
}
