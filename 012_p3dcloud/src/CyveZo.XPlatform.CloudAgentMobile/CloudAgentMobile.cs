/*
 * Wraps a set of cloud web-service calls behind one object, using the static HttpHelperMethods
 * helper for every HTTP request. The shared static _Token is set by a license login and reset when
 * the base URI changes. HttpHelperMethods_ValidateToken, exposed to the helper as its
 * ValidateToken delegate, refreshes the token and reports the new one through TokenChanged. The
 * expected order is: set the base URI (constructor or SetBaseURI), log in (LoginAsync or
 * InitializeAgent*), then call the service methods, which read _Token.AccessToken. Most methods
 * build a string dictionary of header values, pick a relative "ixdetor/api/..." path and an HTTP
 * verb, and pass the response or one of its fields through HttpHelperMethods.ValidateAndThrow
 * before returning it.
 */
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudAgentMobile.Models;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.CloudAgentMobile
{
    /// <summary>
    /// Instances hold almost no state of their own: the token, the token-changed callback and the
    /// helper's base URI and headers are all static, so every instance in the process sees the same
    /// session.
    /// </summary>
    internal class CloudAgentMobile : IDisposable
    {
        #region Static Members

        /// <summary>
        /// Shared by all instances and by the static refresh hook; null until a login or an
        /// explicit SetBaseURI(..., token) stores one, and cleared whenever ValidateAndResetToken
        /// sees a different base URI.
        /// </summary>
        private static Token _Token;
        /// <summary>
        /// In .NET custom date formats 'T' and 'Z' are not format specifiers, so both are written
        /// literally; combined with UtcDateTime and the invariant culture this gives a fixed,
        /// culture-independent UTC timestamp for the MyUsage "from" and "to" headers.
        /// </summary>
        private const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Only tracks whether Dispose already ran; nothing else reads it.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// A single settable delegate rather than an event; HttpHelperMethods_ValidateToken calls
        /// it with Invoke after each successful refresh, so it has to be assigned before a refresh
        /// can happen.
        /// </summary>
        public static Action<Token> TokenChanged { get; set; }

        /// <summary>
        /// Runs once per process before first use of the type, so the helper's ValidateToken hook
        /// is in place even when only the base-URL constructor is used.
        /// </summary>
        static CloudAgentMobile()
        {
            // The hook is static and so is the token it reads, which is why a static method can
            // serve every instance.
            HttpHelperMethods.ValidateToken = HttpHelperMethods_ValidateToken;
        }

        #endregion

        /// <summary>
        /// Re-assigns the same hook the static constructor already set and clears the helper's last
        /// service response, but leaves the base URI and token untouched.
        /// </summary>
        public CloudAgentMobile()
        {
            HttpHelperMethods.ValidateToken = HttpHelperMethods_ValidateToken;
            HttpHelperMethods.ClearLastServiceResponse();
        }

        /// <summary>
        /// Clears the last service response and then switches the helper to the given base URL,
        /// dropping the shared token if that URL differs from the current one.
        /// </summary>
        public CloudAgentMobile(string baseUrl)
        {
            HttpHelperMethods.ClearLastServiceResponse();
            // The token check has to run before SetBaseURI, because it compares the new URL
            // against the helper's current BaseURI; once the new value is stored the two always
            // match and the stale token would survive.
            ValidateAndResetToken(baseUrl);
            HttpHelperMethods.SetBaseURI(baseUrl);
        }

        /// <summary>
        /// This method reset the CloudAgentMobile with default values.
        /// </summary>
        internal void SetBaseURI(string baseURI)
        {
            // Same ordering as the constructor: compare against the old URI, clear the token on a
            // change, then store the new URI.
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI);
        }

        /// <summary>
        /// This method reset the CloudAgentMobile with default values and sets the token as given in
        /// the input parameters.
        /// </summary>
        internal void SetBaseURI(string baseURI, Token token)
        {
            // The reset runs first so the token passed in is not wiped out by it, even when the
            // URI changes.
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI);
            // Whatever the comparison decided, the caller's token becomes the shared token, null
            // included.
            _Token = token;
        }

        internal void SetBaseURI(string baseURI, IDictionary<string, string> headers)
        {
            ValidateAndResetToken(baseURI);
            // Passes the extra headers to the helper together with the URI; the token is kept only
            // if the URI is unchanged.
            HttpHelperMethods.SetBaseURI(baseURI, headers);
        }

        internal void SetBaseURI(string baseURI, IDictionary<string, string> headers, Token token)
        {
            ValidateAndResetToken(baseURI);
            HttpHelperMethods.SetBaseURI(baseURI, headers);
            // Assigned after the reset, as in the two-argument token overload, so the supplied
            // token always wins.
            _Token = token;
        }

        /// <summary>
        /// Uses the discovery URL passed in rather than the stored base URI and sends no access
        /// token, so it can run before login.
        /// </summary>
        internal async Task<GNOSEndpoints> GetCountrySpecificEndpointsAsync(string discoveryURL, string countryCode, string environment, string apiVersion)
        {
            // The regional path segment is built from the country code, for example "DK" becomes
            // "country/DK"; the other arguments go to the helper unchanged.
            return HttpHelperMethods.ValidateAndThrow(await HttpHelperMethods.GetRegionalEndpointsAsync<GNOSEndpoints>(discoveryURL, string.Format("country/{0}", countryCode), environment, apiVersion));
        }

        /// <summary>
        /// Same discovery lookup as the country variant, but keyed by an HIID instead of a country.
        /// </summary>
        internal async Task<GNOSEndpoints> GetHISpecificEndpointsAsync(string discoveryURL, string hiid, string environment, string apiVersion)
        {
            // Concatenates a fixed prefix and the id, so an hiid of "123" produces
            // "hearinginstruments/123"; an empty hiid leaves just the prefix with its trailing
            // slash.
            return HttpHelperMethods.ValidateAndThrow(await HttpHelperMethods.GetRegionalEndpointsAsync<GNOSEndpoints>(discoveryURL, string.Format("{0}{1}", "hearinginstruments/", hiid), environment, apiVersion));
        }

        #region Internal Methods

        /// <summary>
        /// Keeps the token only if the helper already has a non-blank BaseURI that matches the new
        /// one, ignoring case; otherwise the token is dropped.
        /// </summary>
        internal void ValidateAndResetToken(string baseURI)
        {
            // Worked case: with a stored "ABC" and a new "abc" the ordinal case-insensitive
            // comparison matches and the token stays; with a stored "ABC" and a new "ABD", or with
            // no stored URI at all, the token is cleared.
            if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI) ||
                !HttpHelperMethods.BaseURI.Equals(baseURI, StringComparison.OrdinalIgnoreCase))
            {
                _Token = null;
            }
        }

        /// <summary>
        /// Returns the access token to send, first refreshing it when IsTokenExpired says so;
        /// requires a prior login because _Token is dereferenced even on the unexpired path.
        /// </summary>
        internal static async Task<string> HttpHelperMethods_ValidateToken()
        {
            // Only an expired verdict triggers a network refresh; otherwise the cached access
            // token is returned at once.
            if (await IsTokenExpired())
            {
                // The refresh token travels as an additional header named "RefreshToken", not in a
                // body, on the same device token path that LoginAsync uses with Basic
                // authentication.
                var body = new Dictionary<string, string>();
                body.Add("RefreshToken", _Token.RefreshToken);
                // The response replaces the shared token before it is checked, so the old token is
                // gone even if the refresh then fails.
                _Token = await HttpHelperMethods.GetDataAsync<Token>(content: null, authenticationType: AuthenticationType.SegmentToken, relativeUri: "ixdetor/api/device/token", additionalHeaders: body);
                // A null result from ValidateAndThrow is turned into an explicit ServiceException
                // with status 401.
                var token = HttpHelperMethods.ValidateAndThrow(_Token);
                if (token == null)
                    throw new ServiceException(System.Net.HttpStatusCode.Unauthorized, "UnAuthorized");
                // Runs only after a successful refresh and passes the newly stored token, so
                // anything holding a copy of the token can replace it.
                TokenChanged.Invoke(_Token);
            }
            // On both paths the caller gets the access token from whatever _Token holds at this
            // point.
            return _Token.AccessToken;
        }

        /// <summary>
        /// Gets the verdict in two stages: a cheap local check, then, only when that says expired,
        /// a recheck against the server's clock.
        /// </summary>
        internal static async Task<Boolean> IsTokenExpired()
        {
            // This local value is also the fallback result, so if the server recheck fails the
            // token still counts as expired.
            var tokenIsExpired = _Token.IsExpired;
            try
            {
                if (tokenIsExpired)
                {
                    // Fetches server time without authentication, because the token may not be
                    // usable at this point.
                    var serverTime = await HttpHelperMethods.GetDataAsync<DateTimeOffset>(null, AuthenticationType.None, "ixdetor/api/dtsvc");
                    // Re-judges expiry against server UTC time, so a token that looks expired by
                    // the device clock but not by the server clock counts as valid and no refresh
                    // happens.
                    tokenIsExpired = _Token.IsTokenExpired(serverTime.UtcDateTime);
                }
            }
            catch
            {
            }
            // Every exception from the time fetch or the recheck is swallowed by the empty catch,
            // so this method itself never throws for those steps; it returns either the local
            // verdict or the server-based one.
            return tokenIsExpired;
        }

        /// <summary>
        /// The license string is UTF-8 encoded and then Base64 encoded before it is sent with
        /// BasicHeader authentication; for example "ab" becomes the bytes 0x61 0x62 and then
        /// "YWI=".
        /// </summary>
        internal async Task<Token> LoginAsync(String license)
        {
            // Stores the service response directly as the shared token, without passing it through
            // ValidateAndThrow, so a null response clears the session.
            _Token = await HttpHelperMethods.GetDataAsync<Token>(Convert.ToBase64String(Encoding.UTF8.GetBytes(license)), AuthenticationType.BasicHeader, "ixdetor/api/device/token");
            // Callers that need a validated token should use InitializeAgentForTokenAsync, which
            // adds the ValidateAndThrow step.
            return _Token;
        }


        #endregion

        /// <summary>
        /// Logs in and reports success as a bool; the token is stored in _Token both inside
        /// LoginAsync and again here, with the same value.
        /// </summary>
        internal async Task<bool> InitializeAgentAsync(string license)
        {
            _Token = await LoginAsync(license);
            // The bool handed to ValidateAndThrow is true exactly when the login returned a token.
            return HttpHelperMethods.ValidateAndThrow(_Token != null);
        }

        /// <summary>
        /// Same login as InitializeAgentAsync, but returns the token itself after ValidateAndThrow.
        /// </summary>
        internal async Task<Token> InitializeAgentForTokenAsync(string license)
        {
            _Token = await LoginAsync(license);
            return HttpHelperMethods.ValidateAndThrow(_Token);
        }

        /// <summary>
        /// Get initialization info
        /// </summary>
        /// <returns>MobileInitializationInfo</returns>
        internal async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, string deviceID)
        {
            // Right-side keys are prefixed "Right" and left-side keys "Left"; a null model adds no
            // keys for its side, so one-sided calls send only three instrument headers.
            var headers = new Dictionary<string, string>();

            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }

            // Added for every call even when deviceID is null; a Dictionary accepts null values,
            // so the null value reaches the helper.
            headers.Add("DeviceID", deviceID);

            // The access token is read straight from the shared token, so a login must have
            // happened before this call.
            return HttpHelperMethods.ValidateAndThrow(await HttpHelperMethods.GetDataAsync<MobileInitializationInfo>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/initialize", headers));
        }

        /// <summary>
        /// This method register the mobile device.
        /// </summary>
        internal async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments model)
        {
            // Posts the whole model to the register path and reads the DeviceID back from the
            // echoed model of the same type.
            var result = await HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, MobileDeviceWithHearingInstruments>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/register", model);
            // A null response becomes a null DeviceID through the null-conditional operator before
            // validation.
            return HttpHelperMethods.ValidateAndThrow(result?.DeviceID);
        }

        /// <summary>
        /// This method registers the mobile device with its hearing instruments.
        /// </summary>
        internal async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments model)
        {
            // Uses the "device/hi" path instead of "device/register" and expects a ServiceResponse
            // rather than the echoed model.
            var result = await HttpHelperMethods.PostDataAsync<MobileDeviceWithHearingInstruments, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/hi", model);
            // The bool is true only when a response came back and it reports IsSuccess; both
            // conditions feed a single ValidateAndThrow call.
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method updates the UDID(iOS)/ID(Android) of the Mobile Device.
        /// </summary>
        internal async Task<bool> UpdatePNSHandleAsync(MobileDevice mobiledevice)
        {
            // A PUT to the same register path that RegisterMobileDeviceAsync POSTs to; only the
            // verb separates the update from the registration.
            var result = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/register", mobiledevice);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method updated the mobile device information.
        /// </summary>
        internal async Task<bool> UpdateMobileDeviceInfoAsync(MobileDevice mobiledevice)
        {
            // Same verb, path and payload type as UpdatePNSHandleAsync, so the fields set on the
            // MobileDevice passed in decide what the service updates.
            var result = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/register", mobiledevice);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method sets Language selected.
        /// </summary>
        internal async Task<bool> UpdateLanguageAsync(string deviceID, string language)
        {
            // Only DeviceID and Language are set; every other MobileDevice property keeps its
            // default value in the PUT.
            var mobileDevice = new MobileDevice
            {
                DeviceID = deviceID,
                Language = language,
            };
            // Reuses the register PUT path shared with the other device update methods.
            var result = await HttpHelperMethods.PutDataAsync<MobileDevice, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/register", mobileDevice);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        ///<summary>
        /// This method submits the Remote Service Data Package provided in the input. Returns the auto reply message.
        ///</summary>
        internal async Task<string> SubmitRemoteServiceRequestAsync(string packageData)
        {
            // The package text is posted as a string body; the reply is read as a
            // RemoteServiceRequestDataModel, of which only AutoReplyMsg is returned.
            RemoteServiceRequestDataModel result = await HttpHelperMethods.PostDataAsync<string, RemoteServiceRequestDataModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rsr", packageData);
            return HttpHelperMethods.ValidateAndThrow(result?.AutoReplyMsg);
        }

        /// <summary>
        /// This method retrieves all Remote Service Requests submitted for the given hearing instrument.
        /// </summary>
        internal async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            // Same Right/Left header layout as GetInitializationInfoAsync, without DeviceID.
            var headers = new Dictionary<string, string>();

            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }

            // GET on "hi/rsr"; the list is unwrapped from the collection's RSRs property.
            var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestDataModelCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/rsr", headers);
            // A null response yields a null list before validation, through the null-conditional
            // operator.
            return HttpHelperMethods.ValidateAndThrow(result?.RSRs);
        }

        /// <summary>
        /// This method retreives the current status of the given remote service request ID.
        /// </summary>
        internal async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string remoteServiceRequestId, string hiID, string bleAddress, bool includeRSRPackage = false, RemotePackageDataTypeRSR? payloadType = null)
        {
            // id, HIID and BTAddress are always added even when null; this lookup identifies a
            // single instrument with unprefixed keys, unlike the Right/Left layout used elsewhere.
            var headers = new Dictionary<string, string>();
            headers.Add("id", remoteServiceRequestId);
            headers.Add("HIID", hiID);
            headers.Add("BTAddress", bleAddress);
            // bool.ToString writes "True" or "False" with a capital letter, unlike the literal
            // lowercase "true" used for includeRFTPackage.
            headers.Add("includeRSRPackage", includeRSRPackage.ToString());
            // The payloadType header is only present when a value is given; the enum's ToString
            // sends the member name.
            if (payloadType.HasValue)
            {
                headers.Add("payloadType", payloadType.Value.ToString());
            }
            // Same "rsr" path that SubmitRemoteServiceRequestAsync posts to, read here with GET
            // and these headers.
            var result = await HttpHelperMethods.GetDataAsync<RemoteServiceRequestMobileStatusModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rsr", headers);
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// This method submits ADL data to the remote data store. 
        /// </summary>
        internal async Task<bool> SubmitAdlDataAsync(string adlData)
        {
            // The ADL payload is posted as a plain string; success means a non-null
            // ServiceResponse reporting IsSuccess.
            var result = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/adl", adlData);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        ///This method submits DHR data to the remote data store.
        /// </summary>
        internal async Task<bool> SubmitDhrDataAsync(string dhrContentData)
        {
            // Same shape as the ADL submission, on the "dhr" path.
            var result = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/dhr", dhrContentData);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method submits MyUsage data to the remote data store. 
        /// </summary>
        internal async Task<bool> SubmitMyUsageAsync(string myUsageDataPackage)
        {
            // Same shape again, on the "myusage" path; the GET on that path is
            // GetMyUsageDetailsAsync.
            var result = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/myusage", myUsageDataPackage);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method retrieves the details of MyUsage data for given hearing instruments.
        /// </summary>
        internal async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, DateTimeOffset from, DateTimeOffset to, string deviceID)
        {
            // Instrument headers use the same Right/Left layout; the time range and optional
            // device id are added after them.
            var headers = new Dictionary<string, string>();
            if (hiModelRight != null)
            {
                headers.Add("RightHIID", hiModelRight.HIID);
                headers.Add("RightBTAddress", hiModelRight.BTAddress);
                headers.Add("RightFittingID", hiModelRight.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            // Both bounds are converted to UTC first, so an offset of +02:00 with a clock time of
            // 14:30:05 is sent as 12:30:05 in the time part, followed by a literal Z.
            headers.Add("from", from.UtcDateTime.ToString(_DateFormat, System.Globalization.CultureInfo.InvariantCulture));
            headers.Add("to", to.UtcDateTime.ToString(_DateFormat, System.Globalization.CultureInfo.InvariantCulture));
            // Blank or whitespace-only device ids are left out entirely instead of being sent
            // empty.
            if (!string.IsNullOrWhiteSpace(deviceID))
            {
                headers.Add("DeviceID", deviceID);
            }

            // GET on "hi/myusage", which is not the "myusage" path used to submit and to fetch a
            // single package.
            var result = await HttpHelperMethods.GetDataAsync<MyUsageCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/myusage", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method retrieves the details of MyUsage data for given hearing instruments.
        /// </summary>
        internal async Task<String> GetMyUsageDetailsAsync(string id, HearingInstrumentDataModel hiModel)
        {
            // With a null model only the id header is sent; the instrument keys here are
            // unprefixed.
            var headers = new Dictionary<string, string>();
            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
            }
            headers.Add("id", id);

            // Reads one MyUsage record and returns just its MyUsagePackage string.
            var result = await HttpHelperMethods.GetDataAsync<MyUsage>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/myusage", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result.MyUsagePackage : null);
        }

        /// <summary>
        /// This method gets if Remote Optimization Service is available
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            // Sends no headers, so the answer concerns the service as a whole; the GetDataAsync
            // overload without headers is used.
            var result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/ros");
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// This method check if Remote Optimization Service available for given hi
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiModelData)
        {
            // The same "ros" path as IsRemoteOptimizationServiceAvailableAsync; whether instrument
            // headers are present is the only difference, and the key here is "LastFittedID"
            // rather than "FittingID".
            var headers = new Dictionary<string, string>();

            if (hiModelData != null)
            {
                headers.Add("HIID", hiModelData.HIID);
                headers.Add("BTAddress", hiModelData.BTAddress);
                headers.Add("LastFittedID", hiModelData.LastFittedID.ToString());
            }

            // A null hiModelData sends an empty header set, which makes this request match the
            // feature-level check.
            var result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/ros", headers);
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// This method returns the challenge string from the service.
        /// </summary>
        internal async Task<string> GetHearingInstrumentsChallengeAsync()
        {
            // Returns only the Challenge string from the HiChallengeModel response.
            var result = await HttpHelperMethods.GetDataAsync<HiChallengeModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/challenge");
            return HttpHelperMethods.ValidateAndThrow(result?.Challenge);
        }

        /// <summary>
        /// This method validates the challenge response with the web services and returns true if the Challenge was successfully validated.
        /// </summary>
        internal async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse)
        {
            // Posts the caller's challenge response model to the validate path; the result is the
            // usual success flag.
            var result = await HttpHelperMethods.PostDataAsync<HiChallengeModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/device/challenge/validate", challengeResponse);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method updates the status of the remote fine tuning for the given hearing instruments.
        /// </summary>
        internal async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftID, RFTStatus status, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            // Builds the payload in the request body, not in headers: the RFT id, the new status
            // and a list holding zero, one or two instrument models.
            var rft = new RemoteFineTuningDataModel()
            {
                RFTID = rftID,
                RFTStatus = status,
                HearingInstruments = new List<HearingInstrumentDataModel>(),
            };
            // The right model is added before the left one, so with both present the list order is
            // right then left.
            if (hiModelright != null)
            {
                rft.HearingInstruments.Add(hiModelright);
            }
            if (hiModelleft != null)
            {
                rft.HearingInstruments.Add(hiModelleft);
            }

            // PUT on "rft", the same path the two RFT GET methods below read with headers.
            var result = await HttpHelperMethods.PutDataAsync<RemoteFineTuningDataModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft", rft);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        internal async Task<bool> UpdateCurrentRFTDetailsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            // The collection's list is created before anything is added, so it is empty rather
            // than null when both models are null.
            var hearingInstruments = new HearingInstrumentDataModelCollection();
            hearingInstruments.HearingInstruments = new List<HearingInstrumentDataModel>();

            if (hiModelright != null)
            {
                hearingInstruments.HearingInstruments.Add(hiModelright);
            }

            if (hiModelleft != null)
            {
                hearingInstruments.HearingInstruments.Add(hiModelleft);
            }

            // PUT on "hi/rft"; GetLatestRemoteFineTuningDataAsync reads the same path with GET.
            var result = await HttpHelperMethods.PutDataAsync<HearingInstrumentDataModelCollection, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/rft", hearingInstruments);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method gets dispenser message
        /// </summary>
        internal async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftID, HearingInstrumentDataModel hiModel)
        {
            // RFTID is always sent; instrument keys are unprefixed and only added when a model is
            // given.
            var headers = new Dictionary<string, string>();

            headers.Add("RFTID", rftID);
            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
            }
            // Same GET as GetRemoteFineTuningPackageAsync, but without includeRFTPackage and
            // returning Description instead of PackageData.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.Description);
        }
        /// <summary>
        /// This method gets remote fine tuning package if one is available. Otherwise returns null.
        /// </summary>
        /// <returns>Remote Fine Tuning Package</returns>
        internal async Task<string> GetRemoteFineTuningPackageAsync(string rftID, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            // Uses the Right/Left prefixed layout, unlike the single-instrument dispenser message
            // call on the same path.
            var headers = new Dictionary<string, string>();

            headers.Add("RFTID", rftID);
            // A literal lowercase string, unlike the bool.ToString value used for
            // includeRSRPackage.
            headers.Add("includeRFTPackage", "true");
            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }

            if (hiModelleft != null)
            {
                headers.Add("LeftHIID", hiModelleft.HIID);
                headers.Add("LeftBTAddress", hiModelleft.BTAddress);
                headers.Add("LeftFittingID", hiModelleft.LastFittedID.ToString());
            }
            // A null response, or one without package data, gives null, matching the summary's
            // "returns null" before ValidateAndThrow.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.PackageData);
        }

        /// <summary>
        /// This method gets remote fine tuning history
        /// </summary>
        /// <returns>Collection of RemoteFineTuningDataModel</returns>
        internal async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackagesAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var headers = new Dictionary<string, string>();

            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }

            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }

            // Path "rft/GetFirstAndLast"; the list comes from the collection's RFTs property.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft/GetFirstAndLast", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.RFTs);
        }

        /// <summary>
        /// This method gets remote fine tuning history
        /// </summary>
        /// <returns>Collection of RemoteFineTuningDataModel</returns>
        internal async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            var headers = new Dictionary<string, string>();

            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }

            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }

            // Same headers and response type as the first-and-last call, but on the "hi/rft" path.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningDataModelCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/rft", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.RFTs);
        }

        /// <summary>
        ///  This method gets the dispenser contact details
        /// </summary>
        internal async Task<DispenserModel> GetDispenserContactDetails(HearingInstrumentDataModel hiModel)
        {
            // Single-instrument lookup with unprefixed keys, including "LastFittedID"; a null
            // model sends no headers.
            var headers = new Dictionary<string, string>();

            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
                headers.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            // The response object itself is validated and returned.
            return HttpHelperMethods.ValidateAndThrow(await HttpHelperMethods.GetDataAsync<DispenserModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/dispenser", headers));
        }

        /// <summary>
        /// This method gets latest consent info based on the language and HI.
        /// If HI is not given returns the default consent
        /// </summary>
        /// <returns>ConsentModel</returns>
        internal async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode, string stateCode)
        {
            // Language is always sent; every other value is optional and skipped when null, blank
            // or missing.
            var headers = new Dictionary<string, string>();
            headers.Add("Language", language);
            if (!string.IsNullOrWhiteSpace(deviceID))
            {
                headers.Add("DeviceID", deviceID);
            }

            if (hiModelRight != null)
            {
                headers.Add("RightHIID", hiModelRight.HIID);
                headers.Add("RightBTAddress", hiModelRight.BTAddress);
                // Consent uses "RightLastFittedID"/"LeftLastFittedID" keys where most other calls
                // use "RightFittingID"/"LeftFittingID".
                headers.Add("RightLastFittedID", hiModelRight.LastFittedID.ToString());
            }

            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftLastFittedID", hiModelLeft.LastFittedID.ToString());
            }

            // Country and state codes follow the same blank-means-omit rule as the device id.
            if (!string.IsNullOrWhiteSpace(countryCode))
            {
                headers.Add("CountryCode", countryCode);
            }

            if (!string.IsNullOrWhiteSpace(stateCode))
            {
                headers.Add("StateCode", stateCode);
            }

            // With no instrument headers the request carries only language, plus any optional
            // values that were supplied.
            var result = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/consent", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method returns the consentID, Consent Status and Optional Consent Status. 
        /// consentID’ can be used against stored consentID for that patient.
        /// </summary>
        /// <returns>ConsentModel</returns>
        internal async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            // DeviceID is always added, even when null; instrument keys are unprefixed.
            var headers = new Dictionary<string, string>();
            headers.Add("DeviceID", deviceID);

            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
                headers.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }

            // GET on "patient" without includeConsent; GetPatientConsentStatusAsync sends the same
            // request plus that header.
            var result = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/patient", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method returns the current consent status
        /// </summary>
        /// <returns>ConsentModel</returns>
        internal async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            // Builds the same headers as GetPatientConsentedInfoAsync before adding the extra
            // flag.
            var headers = new Dictionary<string, string>();
            headers.Add("DeviceID", deviceID);

            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
                headers.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }

            // This header is the only difference from the consented-info request on the same path.
            headers.Add("includeConsent", "false");

            var result = await HttpHelperMethods.GetDataAsync<ConsentModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/patient", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method submits consent data.
        /// </summary>
        internal async Task<bool> SubmitPatientConsent(string patientName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode)
        {
            // Collects the non-null models, right first; with neither model the list is empty, not
            // null.
            List<HearingInstrumentDataModel> hearingInstruments = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hearingInstruments.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hearingInstruments.Add(hiModelLeft);
            }

            // An anonymous type makes up the POST body, passed to the generic call as object, with
            // consent id, status and optional consents nested in a ConsentModel.
            var patientData = new
            {
                DeviceID = deviceID,
                PatientName = patientName,
                HearingInstruments = hearingInstruments,
                Language = language,
                CountryCode = countryCode,
                StateCode = stateCode,
                Consent = new ConsentModel
                {
                    ConsentID = consentID,
                    Status = status,
                    OptionalConsents = optionalConsent
                }
            };
            // POST on "patient" creates the consent record; the two update methods below use PUT
            // on the same path.
            var result = await HttpHelperMethods.PostDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/patient", patientData);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method updates patient consent
        /// </summary>
        internal async Task<bool> UpdatePatientConsent(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            // Same right-then-left collection as SubmitPatientConsent.
            List<HearingInstrumentDataModel> hearingInstruments = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hearingInstruments.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hearingInstruments.Add(hiModelLeft);
            }

            // Carries only device, instruments and a consent holding id and status; patient name,
            // language and location are not part of the update.
            var patientData = new
            {
                DeviceID = deviceID,
                HearingInstruments = hearingInstruments,
                Consent = new ConsentModel
                {
                    ConsentID = consentID,
                    Status = status
                }
            };
            // PUT on "patient"; UpdateOptionalConsents uses the same verb and path.
            var result = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/patient", patientData);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method updates patient's optional consent. 
        /// </summary>
        internal async Task<bool> UpdateOptionalConsents(string consentID, string optionalConsents, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            // Same right-then-left collection as the other consent methods.
            List<HearingInstrumentDataModel> hearingInstruments = new List<HearingInstrumentDataModel>();
            if (hiModelRight != null)
            {
                hearingInstruments.Add(hiModelRight);
            }
            if (hiModelLeft != null)
            {
                hearingInstruments.Add(hiModelLeft);
            }

            // Sets OptionalConsents and leaves Status at its default, and adds QueryType
            // "OptionalConsents", the field that sets this body apart from UpdatePatientConsent's.
            var patientData = new
            {
                DeviceID = deviceID,
                HearingInstruments = hearingInstruments,
                Consent = new ConsentModel
                {
                    ConsentID = consentID,
                    OptionalConsents = optionalConsents
                },
                QueryType = "OptionalConsents"
            };
            var result = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/patient", patientData);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method gets firmware update release notes for give hi
        /// </summary>
        /// <returns>List</returns>
        internal async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            // languageCode and firmwareVersion are always added, even when null; instrument
            // headers use the Right/Left layout.
            var headers = new Dictionary<string, string>();

            headers.Add("languageCode", languageCode);
            headers.Add("firmwareVersion", firmwareVersion);
            if (hiModelRight != null)
            {
                headers.Add("RightHIID", hiModelRight.HIID);
                headers.Add("RightBTAddress", hiModelRight.BTAddress);
                headers.Add("RightFittingID", hiModelRight.LastFittedID.ToString());
            }

            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }
            // The list is read from the collection's ReleaseNotesList property.
            var result = await HttpHelperMethods.GetDataAsync<RFUReleaseNotesDataModelCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rfu", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.ReleaseNotesList);
        }

        /// <summary>
        /// This method update RFU status for each HI and available RFU on Cloud
        /// </summary>
        internal async Task<bool> UpdateRFUHIStatusAsync(RemoteFirmwareUpdateDataModel rfuHIStatus)
        {
            // Posts the caller's model unchanged to "hi/rfu"; GetRFUHIStatusAsync reads that path
            // with GET.
            ServiceResponse response = await HttpHelperMethods.PostDataAsync<RemoteFirmwareUpdateDataModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/rfu", rfuHIStatus);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// This method downloads firmware update package for give hi
        /// </summary>
        /// <returns>RemoteFirmwareUpdateDataModel</returns>
        internal async Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string rfuID, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            // RFU calls number the sides instead of naming them: the right instrument uses the
            // "_1" keys and the left uses "_2".
            var headers = new Dictionary<string, string>();
            headers.Add("RFUID", rfuID);
            if (hiRight != null)
            {
                // Worked mapping: a right model fills HIID_1, BTAddress_1 and FittingID_1; with
                // only a left model present, only the "_2" keys exist.
                headers.Add("HIID_1", hiRight.HIID);
                headers.Add("BTAddress_1", hiRight.BTAddress);
                headers.Add("FittingID_1", hiRight.LastFittedID.ToString());
            }

            if (hiLeft != null)
            {
                headers.Add("HIID_2", hiLeft.HIID);
                headers.Add("BTAddress_2", hiLeft.BTAddress);
                headers.Add("FittingID_2", hiLeft.LastFittedID.ToString());
            }

            // GET on "rfu/package"; the whole model is returned after validation.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rfu/package", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method gets firmware update status for each HI
        /// </summary>
        /// <returns>List</returns>
        internal async Task<List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI, string DeviceID)
        {
            // DeviceID is always sent, and the instruments use the same "_1"/"_2" numbering as
            // DownloadRFUAsync.
            var headers = new Dictionary<string, string>();
            headers.Add("DeviceID", DeviceID);
            if (rightHI != null)
            {
                headers.Add("HIID_1", rightHI.HIID);
                headers.Add("BTAddress_1", rightHI.BTAddress);
                headers.Add("FittingID_1", rightHI.LastFittedID.ToString());
            }

            if (leftHI != null)
            {
                headers.Add("HIID_2", leftHI.HIID);
                headers.Add("BTAddress_2", leftHI.BTAddress);
                headers.Add("FittingID_2", leftHI.LastFittedID.ToString());
            }
            // The list is read from the collection's RFUs property.
            var result = await HttpHelperMethods.GetDataAsync<RemoteFirmwareUpdateDataModelCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/rfu", headers);
            return HttpHelperMethods.ValidateAndThrow(result?.RFUs);
        }

        /// <summary>
        /// This method gets is service is available for Remote Firmware Update
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            // No headers, so this asks about the feature in general; the instrument-specific
            // variant shares the path.
            var result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rfu/feature");
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// This method gets is service is available for Remote Firmware Update on RFU feature in HI
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            // Only HIID and BTAddress are sent; no fitting id is included for this check.
            var headers = new Dictionary<string, string>();

            if (hiData != null)
            {
                headers.Add("HIID", hiData.HIID);
                headers.Add("BTAddress", hiData.BTAddress);
            }
            // With a null hiData the request carries no headers, the same as
            // IsRemoteFirmwareUpdateServiceAvailableAsync.
            var result = await HttpHelperMethods.GetDataAsync<bool>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rfu/feature", headers);
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// The generic body type is object instead of CallanoPairingInfoModel; the model instance
        /// passed in is the PUT body.
        /// </summary>
        internal async Task<bool> UpdateCallanoPairingInformation(CallanoPairingInfoModel pairingInformation)
        {
            // PUT on "hi/callanopairing"; the result is the usual success flag.
            var result = await HttpHelperMethods.PutDataAsync<object, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/callanopairing", pairingInformation);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method returns the fitting rating.
        /// </summary>
        /// <returns>RemoteFineTuningRatingsModel</returns>
        internal async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            // Right/Left prefixed headers with FittingID keys; GET on "rft/ratings".
            var headers = new Dictionary<string, string>();

            if (hiModelright != null)
            {
                headers.Add("RightHIID", hiModelright.HIID);
                headers.Add("RightBTAddress", hiModelright.BTAddress);
                headers.Add("RightFittingID", hiModelright.LastFittedID.ToString());
            }
            if (hiModelLeft != null)
            {
                headers.Add("LeftHIID", hiModelLeft.HIID);
                headers.Add("LeftBTAddress", hiModelLeft.BTAddress);
                headers.Add("LeftFittingID", hiModelLeft.LastFittedID.ToString());
            }

            var result = await HttpHelperMethods.GetDataAsync<RemoteFineTuningRatingsModel>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft/ratings", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// This method update the fitting rating
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, RemoteFineTuningRatingsModel updateModel)
        {
            // Replaces whatever instrument list the caller's model had; the caller's object is
            // changed in place and keeps this list after the call.
            updateModel.HearingInstruments = new List<HearingInstrumentDataModel>();

            if (hiModelright != null)
            {
                updateModel.HearingInstruments.Add(hiModelright);
            }
            if (hiModelLeft != null)
            {
                updateModel.HearingInstruments.Add(hiModelLeft);
            }

            // PUT on the same ratings path that GetFittingRatingAsync reads.
            var result = await HttpHelperMethods.PutDataAsync<RemoteFineTuningRatingsModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/rft/ratings", updateModel);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// This method gets the client license
        /// </summary>
        /// <returns>client license</returns>
        internal async Task<String> GetClientLicenseAsync(AppLicenseRequestModel licenseRequest)
        {
            // Sends null content with BasicHeader authentication and does not touch _Token, so it
            // can be called before any login.
            var result = await HttpHelperMethods.PostDataAsync<AppLicenseRequestModel, ClientLicense>(null, AuthenticationType.BasicHeader, "ixdetor/api/license", licenseRequest);
            return HttpHelperMethods.ValidateAndThrow(result?.License);
        }

        /// <summary>
        /// This method gets the refresh the client license
        /// </summary>
        /// <returns>client license</returns>
        internal async Task<String> RenewClientLicenseAsync(string expiredLicense)
        {
            // The expired license is wrapped in a ClientLicense request marked as a renewal and
            // tagged with this SDK's ClientID.
            var licenseRequest = new ClientLicense();
            licenseRequest.License = expiredLicense;
            licenseRequest.IsRenewal = true;
            licenseRequest.ClientID = ClientID.CloudAgentMobileSDK;

            // PUT on the same "license" path that GetClientLicenseAsync POSTs to, again without
            // the shared token.
            var result = await HttpHelperMethods.PutDataAsync<ClientLicense, ClientLicense>(null, AuthenticationType.BasicHeader, "ixdetor/api/license", licenseRequest);
            return HttpHelperMethods.ValidateAndThrow(result?.License);
        }


        /// <summary>
        /// This method gets telekey is enabled or not
        /// </summary>
        /// <returns>bool</returns>
        internal async Task<bool> IsTelekeyEnabledAsync(HearingInstrumentDataModel hiModel)
        {
            // Unprefixed single-instrument keys with "LastFittedID"; a null model sends no
            // headers.
            var headers = new Dictionary<string, string>();

            if (hiModel != null)
            {
                headers.Add("HIID", hiModel.HIID);
                headers.Add("BTAddress", hiModel.BTAddress);
                headers.Add("LastFittedID", hiModel.LastFittedID.ToString());
            }
            // The service result is a plain boolean on the "telekey" path.
            var result = await HttpHelperMethods.GetDataAsync<Boolean>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/telekey", headers);
            return HttpHelperMethods.ValidateAndThrow(result);
        }

        /// <summary>
        /// This method to have hi factory reset.
        /// </summary>
        internal async Task<bool> HIFactoryResetAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            // Uses the numbered "_1"/"_2" keys like the RFU calls, but with no fitting ids.
            var headers = new Dictionary<string, string>();
            if (rightHI != null)
            {
                headers.Add("HIID_1", rightHI.HIID);
                headers.Add("BTAddress_1", rightHI.BTAddress);
            }

            if (leftHI != null)
            {
                headers.Add("HIID_2", leftHI.HIID);
                headers.Add("BTAddress_2", leftHI.BTAddress);
            }
            // The only DELETE in the class; the instrument identity travels in headers rather than
            // in a body.
            var result = await HttpHelperMethods.DeleteDataAsync<ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/reset", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        /// <summary>
        /// hiMsgModel must be non-null, because DeviceID and MessageType are read from it directly.
        /// </summary>
        internal async Task<HIMessageCollection> GetHIMessagesAsync(HIMessageModel hiMsgModel)
        {
            // DeviceID is always added; the side headers depend on the instrument list.
            var headers = new Dictionary<string, string>();
            headers.Add("DeviceID", hiMsgModel.DeviceID);
            // Picks the first instrument whose EarSide is Right; extra right-side entries are
            // ignored, and a null list gives null, so no right headers are added.
            var rightEarHI = hiMsgModel.HearingInstruments?.Where(a => a.EarSide == EarSide.Right).FirstOrDefault();
            if (rightEarHI != null)
            {
                headers.Add("RightHIID", rightEarHI.HIID);
                headers.Add("RightBTAddress", rightEarHI.BTAddress);
                headers.Add("RightFittingID", rightEarHI.LastFittedID.ToString());
            }
            // The same selection for the left side, independent of the right one, so a list with
            // only left entries sends only Left headers.
            var leftEarHI = hiMsgModel.HearingInstruments?.Where(a => a.EarSide == EarSide.Left).FirstOrDefault();
            if (leftEarHI != null)
            {
                headers.Add("LeftHIID", leftEarHI.HIID);
                headers.Add("LeftBTAddress", leftEarHI.BTAddress);
                headers.Add("LeftFittingID", leftEarHI.LastFittedID.ToString());
            }

            // The enum's ToString sends the member name as the MessageType header.
            headers.Add("MessageType", hiMsgModel.MessageType.ToString());
            // GET on "hi/message"; UpdateHIMessageStatusAsync uses PUT on the same path.
            var result = await HttpHelperMethods.GetDataAsync<HIMessageCollection>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/message", headers);
            return HttpHelperMethods.ValidateAndThrow(result != null ? result : null);
        }

        /// <summary>
        /// Puts the caller's status model as the body; success is the usual non-null-and-IsSuccess
        /// check.
        /// </summary>
        internal async Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMsgStatusUpdateModel)
        {
            var response = await HttpHelperMethods.PutDataAsync<HIMessageStatusUpdateModel, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/hi/message", hiMsgStatusUpdateModel);
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Posts the package content as a string to "self/fitting" with the same success check as
        /// the other submit methods.
        /// </summary>
        internal async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
        {
            var result = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(_Token.AccessToken, AuthenticationType.SegmentSharedKey, "ixdetor/api/self/fitting", packageContent);
            return HttpHelperMethods.ValidateAndThrow(result != null && result.IsSuccess());
        }

        #region IDisposable Support

        /// <summary>
        /// Only sets disposedValue the first time; no token, header or helper state is cleared,
        /// because those are static and shared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Later calls find the flag set and do nothing, so Dispose can be called more than
                // once.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Calls Dispose(true) and leaves instance methods usable, since no method checks
        /// disposedValue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
