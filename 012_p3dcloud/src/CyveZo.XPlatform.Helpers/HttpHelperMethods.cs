using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// Sends the REST requests of the cloud agents: JSON in and out, the token in the Authorization header,
    /// the parameters and default headers as request headers. A failed request returns default and is kept
    /// as the last error of the caller's flow: it goes to the ErrorHandler and ValidateAndThrow throws it
    /// there, whatever other requests run meanwhile.
    /// </summary>
    public static class HttpHelperMethods
    {
        private static readonly HttpClient _Client = new HttpClient();
        private static IDictionary<string, string> _Headers;
        private static readonly AsyncLocal<StrongBox<ServiceException>> _LastError = new AsyncLocal<StrongBox<ServiceException>>();

        public static string BaseURI { get; private set; }

        /// <summary>
        /// Receives every failed request.
        /// </summary>
        public static Action<ServiceException> ErrorHandler { get; set; }

        /// <summary>
        /// Returns the valid access token, refreshing it first when it has expired.
        /// </summary>
        public static Func<Task<string>> ValidateToken { get; set; }

        public static void SetBaseURI(string baseURI)
        {
            SetBaseURI(baseURI, null);
        }

        public static void SetBaseURI(string baseURI, IDictionary<string, string> headers)
        {
            BaseURI = baseURI;
            _Headers = headers;
        }

        /// <summary>
        /// Starts the caller's flow on an empty last error; each request does so before it is sent.
        /// </summary>
        public static void ClearLastServiceResponse()
        {
            _LastError.Value = new StrongBox<ServiceException>();
        }

        /// <summary>
        /// Returns the value, or throws the error of the last request if it failed.
        /// </summary>
        public static T ValidateAndThrow<T>(T value)
        {
            if (_LastError.Value?.Value != null)
            {
                throw _LastError.Value.Value;
            }
            return value;
        }

        public static Task<T> GetRegionalEndpointsAsync<T>(string discoveryURL, string relPath, string environment, string apiVersion)
        {
            ClearLastServiceResponse();
            if (string.IsNullOrWhiteSpace(discoveryURL))
            {
                OnError(new ServiceException(HttpStatusCode.BadRequest, "A discovery URL should be passed to find the regional endpoints"));
                return Task.FromResult(default(T));
            }

            var query = new List<string>();
            if (!string.IsNullOrWhiteSpace(environment))
            {
                query.Add("environment=" + Uri.EscapeDataString(environment));
            }
            if (!string.IsNullOrWhiteSpace(apiVersion))
            {
                query.Add("api-version=" + Uri.EscapeDataString(apiVersion));
            }
            var relativeUri = query.Count > 0 ? relPath + "?" + string.Join("&", query) : relPath;
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, ToUri(discoveryURL, relativeUri)));
        }

        public static Task<T> GetDataAsync<T>(string content, AuthenticationType authenticationType, string relativeUri, IDictionary<string, string> additionalHeaders = null)
        {
            ClearLastServiceResponse();
            return SendAsync<T>(HttpMethod.Get, content, authenticationType, relativeUri, additionalHeaders, null);
        }

        public static Task<TR> PostDataAsync<TB, TR>(string content, AuthenticationType authenticationType, string relativeUri, TB body)
        {
            ClearLastServiceResponse();
            return SendAsync<TR>(HttpMethod.Post, content, authenticationType, relativeUri, null, ToJsonContent(body));
        }

        public static Task<TR> PutDataAsync<TB, TR>(string content, AuthenticationType authenticationType, string relativeUri, TB body)
        {
            ClearLastServiceResponse();
            return SendAsync<TR>(HttpMethod.Put, content, authenticationType, relativeUri, null, ToJsonContent(body));
        }

        public static Task<TR> DeleteDataAsync<TR>(string content, AuthenticationType authenticationType, string relativeUri, IDictionary<string, string> additionalHeaders)
        {
            ClearLastServiceResponse();
            return SendAsync<TR>(HttpMethod.Delete, content, authenticationType, relativeUri, additionalHeaders, null);
        }

        private static async Task<T> SendAsync<T>(HttpMethod method, string content, AuthenticationType authenticationType, string relativeUri, IDictionary<string, string> additionalHeaders, HttpContent body)
        {
            var authorization = await GetAuthorizationAsync(content, authenticationType);

            var request = new HttpRequestMessage(method, ToUri(BaseURI, relativeUri)) { Content = body };
            request.Headers.Authorization = authorization;
            foreach (var header in (_Headers ?? Enumerable.Empty<KeyValuePair<string, string>>()).Concat(additionalHeaders ?? Enumerable.Empty<KeyValuePair<string, string>>()))
            {
                if (header.Value != null)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return await SendAsync<T>(request);
        }

        private static async Task<AuthenticationHeaderValue> GetAuthorizationAsync(string content, AuthenticationType authenticationType)
        {
            switch (authenticationType)
            {
                case AuthenticationType.BasicHeader:
                    return content == null ? null : new AuthenticationHeaderValue("Basic", content);
                case AuthenticationType.SegmentSharedKey:
                    var token = ValidateToken != null ? await ValidateToken() : content;
                    return new AuthenticationHeaderValue("Bearer", token);
                case AuthenticationType.SegmentToken:
                case AuthenticationType.Certificate:
                    return content == null ? null : new AuthenticationHeaderValue("Bearer", content);
                default:
                    return null;
            }
        }

        private static async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            try
            {
                using (var response = await _Client.SendAsync(request))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        OnError(new ServiceException(response.StatusCode, string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase : text));
                        return default(T);
                    }
                    return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
                }
            }
            catch (HttpRequestException ex)
            {
                OnError(new ServiceException(HttpStatusCode.ServiceUnavailable, ex.Message));
                return default(T);
            }
        }

        private static void OnError(ServiceException exception)
        {
            _LastError.Value.Value = exception;
            ErrorHandler?.Invoke(exception);
        }

        private static Uri ToUri(string baseURI, string relativeUri)
        {
            return new Uri(new Uri(baseURI.TrimEnd('/') + "/"), relativeUri);
        }

        private static HttpContent ToJsonContent<TB>(TB body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }
    }
}
