using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CloudAgentMobile
{
    public static class CloudAgent
    {
        private static Action<ServiceException> _OnErrorCallback = null;
        private static string _BaseURI = null;
        private static IDictionary<string, string> _headers = null;

        internal static Token _Token = null;

        public static event TokenChangedDelegate OnTokenChanged;

        #region Public Operation Methods

        static CloudAgent()
        {
            CloudAgentMobile.TokenChanged = CloudAgentMobile_OnTokenChanged;
        }

        /// <summary>
        /// Function to set the Error Callback Function
        /// </summary>
        public static Action<ServiceException> OnErrorCallback
        {
            get
            {
                return CloudAgent._OnErrorCallback;
            }
            set
            {
                CloudAgent._OnErrorCallback = value;
                HttpHelperMethods.ErrorHandler = CloudAgent_OnErrorOccurred;
            }
        }

        /// <summary>
        /// Method using which the Base URI for Cloud Access Service should be set
        /// </summary>
        /// <param name="baseAddress">Base Address of the Cloud Access Service</param>
        /// <param name="subscriptionKey">Subscription key to be sent with the requests going to Cloud Server</param>
        public static void SetBaseURI(string baseAddress, string subscriptionKey)
        {
            _BaseURI = baseAddress;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// Method using which the Base URI for Cloud Access Service should be set
        /// </summary>
        /// <param name="baseAddress">Base Address of the Cloud Access Service</param>
        /// <param name="headers">Dictionary of headers that needs to be added to the requests going to Cloud Server</param>
        /// <param name="subscriptionKey">Subscription key to be sent with the requests going to Cloud Server</param>
        public static void SetBaseURI(string baseAddress, IDictionary<string, string> headers, string subscriptionKey)
        {
            _BaseURI = baseAddress;
            _headers = headers;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// Sets the regional url with the endpoint from the countrycode mentioned using service discovery.
        /// </summary>
        /// <param name="countryCode">Mandatory field - based on the country code from user cloud service would be set</param>
        /// <param name="headers">Dictionary of headers that needs to be added to the requests going to Cloud Server</param>
        /// <param name="discoveryURL">Optional parameter - Service Discoverey URL</param>
        /// <param name="environment">Environment in which the service needs to be accesses</param>
        /// <param name="apiVersion">API version to be used to look up Service Discovery</param>
        public static async Task<GNOSEndpoints> SetRegionSpecificURIAsync(string countryCode, string subscriptionKey, IDictionary<string, string> headers = null, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                response = await agent.GetCountrySpecificEndpointsAsync(discoveryURL, countryCode, environment, apiVersion);
                response = GetLatestRegionalEndpoint(response);
                ServiceEndpoint serviceEndpoint = response?.ServiceEndpoints?.FirstOrDefault(a => a.EndpointName.Equals("urn:gnos:services", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(serviceEndpoint?.EndpointUrl))
                {
                    SetBaseURI(serviceEndpoint.EndpointUrl, headers, subscriptionKey);
                }
            }

            return response;
        }

        /// <summary>
        /// Returns the service endpoint based on the Country code that would be available for a particular hearing instrument
        /// </summary>
        /// <param name="countryCode">Mandatory field - based on the country code service endpoint would be returned</param>
        /// <param name="discoveryURL">Optional parameter - Service Discoverey URL</param>
        /// <param name="environment">Environment in which the service needs to be accesses</param>
        /// <param name="apiVersion">API version to be used to look up Service Discovery</param>
        public static async Task<GNOSEndpoints> GetRegionSpecificURIAsync(string countryCode, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                response = await agent.GetCountrySpecificEndpointsAsync(discoveryURL, countryCode, environment, apiVersion);
                response = GetLatestRegionalEndpoint(response);
            }

            return response;
        }

        /// <summary>
        /// Returns the region specific endpoint for the HI.
        /// </summary>
        /// <param name="hiid">Mandatory field.</param>
        /// <param name="discoveryURL">Optional field - Service disoveryURL</param>
        /// <param name="apiVersion">Optional field - API Version.</param>
        /// <param name="environment">Optional field - Environment Name.</param>
        public static async Task<GNOSEndpoints> GetHISpecificRegionalURIAsync(string hiid, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            GNOSEndpoints response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                response = await agent.GetHISpecificEndpointsAsync(discoveryURL, hiid, environment, apiVersion);
                response = GetLatestRegionalEndpoint(response);
            }

            return response;
        }

        private static GNOSEndpoints GetLatestRegionalEndpoint(GNOSEndpoints endpointCollection)
        {
            GNOSEndpoints endpoint = null;
            ServiceEndpoint data = null;
            if (endpointCollection?.ServiceEndpoints?.Count > 0)
            {
                //There should be only one end point in the collection. So, we need to pass the gnos advertisment which has the latest deprecation date
                var activeServices = endpointCollection.ServiceEndpoints.Where(a => a.EndpointName.Equals("urn:gnos:services", StringComparison.OrdinalIgnoreCase))?.OrderBy(b => b.DeprecationDate)?.ToList();
                endpoint = new GNOSEndpoints();
                endpoint.CountryCode = endpointCollection.CountryCode;
                endpoint.Environment = endpointCollection.Environment;
                endpoint.ValidUntil = endpointCollection.ValidUntil;
                endpoint.ServiceEndpoints = new List<ServiceEndpoint>();
                if (activeServices.Count > 0)
                {
                    //The last option would be used only if there are two advertisements which are Active. ie) the first one with value as null
                    //and second one with date value greater than the current date.
                    data = activeServices[0].DeprecationDate == null ? activeServices[0] : activeServices[activeServices.Count - 1];
                    endpoint.ServiceEndpoints.Add(data);
                }
            }
            return endpoint;
        }

        /// <summary>
        /// Initializes the Cloud Agent and returns true if response token is available otherwise returns false
        /// </summary>
        /// <param name="licenseXml">License XML Serial Number obtained from the license</param>
        public static async Task<bool> InitializeAgentAsync(string licenseXml)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                _Token = await agent.InitializeAgentForTokenAsync(licenseXml);
            }
            return _Token != null;
        }

        /// <summary>
        /// Returns the Token value generated by the Token Service to be used for further operation with Cloud Access Service
        /// </summary>
        /// <param name="licenseXml">maximum of 4*500 characters</param>
        /// <returns>Token value as string</returns>
        public static async Task<Token> InitializeAgentForTokenAsync(string licenseXml)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                _Token = await agent.InitializeAgentForTokenAsync(licenseXml);
            }
            return _Token;
        }

        /// <summary>
        /// Sets the value of the Token to be used for accessing cloud service 
        /// </summary>
        /// <param name="token">If the token is already generated and saved, it can be passed as the method argument</param>
        public static void SetToken(Token token)
        {
            _Token = token;
            SetBaseAddress(new CloudAgentMobile());
        }

        /// <summary>
        /// Returns the Initialzation Information to the mobile device for the both Left and Right Hearing Instruments. 
        /// </summary>
        /// <param name="hiModelright">Mandatory Information to be used to connect to HI</param>
        /// <param name="hiModelLeft">Mandatory Information to be used to connect to HI</param>
        /// <param name="deviceID">Optional, the unique ID of the requesting device</param>
        public static async Task<MobileInitializationInfo> GetInitializationInfoAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, string deviceID = null)
        {
            MobileInitializationInfo initInfo = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                initInfo = await agent.GetInitializationInfoAsync(hiModelright, hiModelLeft, deviceID);
            }
            return initInfo;
        }

        /// <summary>
        /// Used to validate the hearing instruments connected either through WIFi or through BLE during initialization of the cloud agent SDK.
        /// Pass down the hearing instrument challenge and response values to the cloud for validation
        /// </summary>
        /// <param name="challengeResponse">Mandatory field.</param>
        public static async Task<bool> ValidateHIChallengeAsync(HiChallengeModel challengeResponse)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.ValidateHIChallengeAsync(challengeResponse);
            }
            return response;
        }

        /// <summary>
        /// Register a new mobile device. The device must not already exist.
        /// </summary>
        /// <param name="deviceInfo">Mobile Device information to be registered</param>
        public static async Task<string> RegisterMobileDeviceAsync(MobileDeviceWithHearingInstruments deviceInfo)
        {
            string ssid = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                ssid = await agent.RegisterMobileDeviceAsync(deviceInfo);
            }
            return ssid;
        }

        /// <summary>
        /// Registers a Mobile Device to one or more hearing instruments (BondingRegister)
        /// </summary>
        /// <param name="deviceInfoWithHI">Bond Information between the Mobile Device and the Hearing instrument.</param>
        public static async Task<bool> RegisterMobileDeviceWithHIAsync(MobileDeviceWithHearingInstruments deviceInfoWithHI)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.RegisterMobileDeviceWithHIAsync(deviceInfoWithHI);
            }
            return response;
        }

        /// <summary>
        /// Updates the Notification handle for the mobile device for which the notification usage is granted.
        /// </summary>
        /// <param name="deviceInfo">The DeviceID of the mobile device and the new notification handle</param>
        public static async Task<bool> UpdatePNSHandleAsync(MobileDevice deviceInfo)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdatePNSHandleAsync(deviceInfo);
            }
            return response;
        }

        /// <summary>
        /// Updates the mobile device information
        /// </summary>
        /// <param name="deviceInfo">The updated DeviceID of the mobile device information.</param>
        public static async Task<bool> UpdateMobileDeviceInfoAsync(MobileDevice deviceInfo)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateMobileDeviceInfoAsync(deviceInfo);
            }
            return response;
        }

        /// <summary>
        /// Updates the language of the mobile device for which the request is sent
        /// </summary>
        /// <param name="deviceID">The DeviceID of the mobile device</param>
        /// <param name="language">The new language selected by the user.</param>
        public static async Task<bool> UpdateLanguageAsync(string deviceID, string language)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateLanguageAsync(deviceID, language);
            }
            return response;
        }

        /// <summary>
        ///  Notifies the Cloud that an Remote Service Request (RSR) is available for the hearing instruments bonded to the requesting mobile device.
        /// </summary>
        /// <param name="packageData">Result of the Create RSR SDK operation <see cref="RemoteServiceRequestDataModel"/></param>
        public static async Task<string> SubmitRemoteServiceRequestAsync(string packageData)
        {
            string rsrId = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                rsrId = await agent.SubmitRemoteServiceRequestAsync(packageData);
            }
            return rsrId;
        }

        /// <summary>
        /// Method used to receive the remote service requests
        /// </summary>
        /// <param name="hiModelright">Details of the hearing instrument model connected for which remote service request needs to be obtained</param>
        /// <param name="hiModelLeft">Details of the hearing instrument model connected for which remote service request needs to be obtained</param>
        public static async Task<List<RemoteServiceRequestDataModel>> GetRemoteServiceRequestsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteServiceRequestDataModel> content = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                content = await agent.GetRemoteServiceRequestsAsync(hiModelright, hiModelLeft);
            }
            return content;
        }

        ///<summary>
        ///Gets the current status of processing for the requested remote service request
        ///</summary>
        ///<param name="remoteServiceRequestId">Mandatory</param>
        ///<param name="hiID">This should be same for both hearing instruments</param>
        ///<param name="bleAddress">Optional, ble address of requesting device.</param>
        ///<param name="includeRSRPackage">Optional, boolean value whether to includeB64EncodedPackage or not</param>
        /// <param name="payloadType">Optional, data payload type is expected to be passed when b64Encoded package is set to true for including and processing data based on the payload type.</param>
        public static async Task<RemoteServiceRequestMobileStatusModel> GetRemoteServiceRequestCurrentStatusAsync(string remoteServiceRequestId, string hiID, string bleAddress, bool includeRSRPackage = false, RemotePackageDataTypeRSR? payloadType = null)
        {
            RemoteServiceRequestMobileStatusModel rsrStatus = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                rsrStatus = await agent.GetRemoteServiceRequestCurrentStatusAsync(remoteServiceRequestId, hiID, bleAddress, includeRSRPackage, payloadType);
            }
            return rsrStatus;
        }

        /// <summary>
        /// Method to store the ADL Activity on the mobile phone using the Cloud
        /// </summary>
        /// <param name="adlPackageData">Base64 encoded content of the ADL Activity Data from <see cref="ContentPackageDataModel"/></param>
        public static async Task<bool> SubmitAdlDataAsync(string adlPackageData)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.SubmitAdlDataAsync(adlPackageData);
            }
            return response;
        }

        /// <summary>
        /// Method to send the Device Health Readings (DHR) to Cloud Service from Mobile Device.
        /// </summary>
        /// <param name="dhrContentData">Base64 encoded contents of the ContentPackageData received from SDK</param>
        public static async Task<bool> SubmitDhrDataAsync(string dhrContentData)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.SubmitDhrDataAsync(dhrContentData);
            }
            return response;
        }

        /// <summary>
        /// Method to submit MyUsage data to cloud service
        /// </summary>
        /// <remarks>myUsageDataPackage is the ContentPackageData obtained while executing myUsage at SDK. Should be passed as it is.</remarks>
        /// <param name="myUsageDataPackage">Packaged data of myUsagedata as obtained from SDK.</param>
        public static async Task<bool> SubmitMyUsageAsync(string myUsageDataPackage)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.SubmitMyUsageAsync(myUsageDataPackage);
            }
            return response;
        }

        /// <summary>
        /// Method used to obtain the list of myusage of both hearing instruments.
        /// </summary>
        /// <param name="hiModelRight">Mandatory. The hearing instrument Id of the right Hearing Instrument</param>
        /// <param name="hiModelLeft">Mandatory. The Hearing Instrument Id of the left Hearing Instrument</param>
        /// <param name="from">Mandatory. The date from which the data has to be retrieved</param>
        /// <param name="to">Mandatory. The date up to which the data has to be retrieved</param>
        /// <param name="deviceID">Optional. Device ID generate by the SDK</param>
        public static async Task<MyUsageCollection> GetMyUsageAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, DateTimeOffset from, DateTimeOffset to, string deviceID)
        {
            MyUsageCollection response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetMyUsageAsync(hiModelRight, hiModelLeft, from, to, deviceID);
            }
            return response;
        }

        /// <summary>
        /// Method to obtain the All day tracker data from the Cloud to be processed offline by the mobile device.
        /// </summary>
        /// <param name="myUsageID">Mandatory. The MyUsageID</param>
        /// <param name="hiModel">Mandatory. The hearing instrument Left or Right.</param>
        public static async Task<string> GetMyUsageDetailsAsync(string myUsageID, HearingInstrumentDataModel hiModel)
        {
            string allDayTrackerDataPackage = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                allDayTrackerDataPackage = await agent.GetMyUsageDetailsAsync(myUsageID, hiModel);
            }
            return allDayTrackerDataPackage;
        }

        /// <summary>
        /// Checks if the remote optimization service is available or not
        /// </summary>
        public static async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.IsRemoteOptimizationServiceAvailableAsync();
            }
            return response;
        }

        /// <summary>
        /// Checks if the remote optimization service is available for the given hearing instrument
        /// </summary>
        /// <param name="hiData">The hearing instrument to check.</param>
        public static async Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hiData);
            }
            return response;
        }

        /// <summary>
        /// Method to update the status of the RFT in cloud (accepted, rejected). 
        /// </summary>
        /// <param name="rftID">The RFT ID that needs to be updated.</param>
        /// <param name="status">The State of the RFT to be updated.</param>
        /// <param name="hiModelright">Mandatory Information to be used to connect to HI positero Right</param>
        /// <param name="hiModelleft">Mandatory Information to be used to connect to HI positero Left</param>
        public static async Task<bool> UpdateRemoteFineTuningStatusAsync(string rftID, RFTStatus status, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateRemoteFineTuningStatusAsync(rftID, status, hiModelright, hiModelleft);
            }
            return response;
        }

        /// <summary>
        /// Method to update the Current RFT andthe associated details for the given hearing instrument like Serial Number, Device ID etc.
        /// </summary>
        /// <param name="hiModelright">Mandatory Information to be used to connect to HI positero Right</param>
        /// <param name="hiModelleft">Mandatory Information to be used to connect to HI positero Left</param>
        public static async Task<bool> UpdateCurrentRFTDetailsAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateCurrentRFTDetailsAsync(hiModelright, hiModelleft);
            }
            return response;
        }

        /// <summary>
        /// Method to Get the RFT Dispenser Message for the given RFT ID. Plese do Not convert this dispenser message to base64. It is already base64 encoded.
        /// </summary>
        /// <param name="rftID">Mandatory field. Based on the hearing instrument and ID the response will be pulled. </param>
        /// <param name="hiModel">The model of the hearing instrument to be used to send as part of the URL fields</param>
        /// <returns>The message sent by the dispenser</returns>
        public static async Task<string> GetRemoteFineTuningDispenserMessageAsync(string rftID, HearingInstrumentDataModel hiModel)
        {
            string dispenserMessage = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                dispenserMessage = await agent.GetRemoteFineTuningDispenserMessageAsync(rftID, hiModel);
            }

            return dispenserMessage;
        }

        /// <summary>
        /// Method to obtain the RFT package from the Cloud. Only one RFT package based on the Right or Left ID matching to the hearing instrument is returned
        /// </summary>
        /// <param name="rftID">Next RFT ID that needs to be returned for which the hearing instrument is mapped</param>
        /// <param name="hiModelright">Mandatory field. Right HA Origin model number</param>
        /// <param name="hiModelleft">Mandatory field. Left HA Origin model number</param>
        /// <returns>Single RFT Package corresponding to the HI Model number<br></br>
        /// <remarks>Method returns packets generated after 3.1.19 version. Should use GetLatestRemoteFineTuningDataAsync to get the list of latest packages </remarks>
        /// </returns>
        public static async Task<string> GetRemoteFineTuningPackageAsync(string rftID, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            string rftPackage = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                rftPackage = await agent.GetRemoteFineTuningPackageAsync(rftID, hiModelright, hiModelleft);
            }

            return rftPackage;
        }

        /// <summary>
        /// API to get Latest RFT packages.
        /// </summary>
        /// <param name="hiModelright">Mandatory field. Right HA Origin model number.</param>
        /// <param name="hiModelLeft">Mandatory field. Left HA Origin model number.</param>
        /// <returns>Single latest RFT package for each hearing instrument (behind-the-ear)</returns>
        public static async Task<List<RemoteFineTuningDataModel>> GetLatestRemoteFineTuningDataAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteFineTuningDataModel> rftPackages = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                rftPackages = await agent.GetLatestRemoteFineTuningDataAsync(hiModelright, hiModelLeft);
            }

            return rftPackages;
        }

        /// <summary>
        /// API to get latest and first RFT packages for both BTE Left and Right.
        /// </summary>
        /// <param name="hiModelright">Mandatory field. Right HA Origin model number.</param>
        /// <param name="hiModelLeft">Mandatory field. Left HA Origin model number.</param>
        /// <returns>Response will always contain four packages. Latest RFT package of BTE Left, First RFT package of BTE Left,
        /// The latest RFT package of BTE Right and First RFT package of BTE Right. Latest and Firstt RFT package will be the same for no RFT</returns>
        public static async Task<List<RemoteFineTuningDataModel>> GetFirstAndLastRemoteFineTuningPackagesAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            List<RemoteFineTuningDataModel> rftPackages = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                rftPackages = await agent.GetFirstAndLastRemoteFineTuningPackagesAsync(hiModelright, hiModelLeft);
            }

            return rftPackages;
        }

        /// <summary>
        ///Method to obtain the challenge from the hearing instruents. The challenge is base64 encoded and is in teh form of nonce.
        /// </summary>
        public static async Task<string> GetHearingInstrumentsChallengeAsync()
        {
            string challenge = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                challenge = await agent.GetHearingInstrumentsChallengeAsync();
            }
            return challenge;
        }

        /// <summary>
        /// Method to get the latest consent
        /// </summary>
        /// <param name="language">Mandatory. The Language</param>
        /// <param name="hiModelRight">Mandatory field. The Right hearing instrument model number.</param>
        /// <param name="hiModelLeft">Mandatory Field. The left hearing instrument model number.</param>
        /// <param name="deviceID">Optional field. The device ID if selected.</param>
        /// <param name="countryCode">Mandatory. The ISO country code</param>
        /// <param name="stateCode">Optional. US state code.</param>
        public static async Task<ConsentModel> GetLatestConsentAsync(string language, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string countryCode, string stateCode = null)
        {
            ConsentModel consentModel = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                consentModel = await agent.GetLatestConsentAsync(language, hiModelRight, hiModelLeft, deviceID, countryCode, stateCode);
            }
            return consentModel;
        }

        /// <summary>
        /// Method to get the consent status
        /// </summary>
        /// <param name="deviceID">Mandatory. The device ID</param>
        /// <param name="hiModel">Mandatory. The hearing instrument ID of the hearing instrument.</param>
        public static async Task<ConsentModel> GetPatientConsentedInfoAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            ConsentModel consentModel = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                consentModel = await agent.GetPatientConsentedInfoAsync(deviceID, hiModel);
            }
            return consentModel;
        }

        /// <summary>
        /// Checks for the last status of the consent.
        /// </summary>
        public static async Task<ConsentModel> GetPatientConsentStatusAsync(string deviceID, HearingInstrumentDataModel hiModel)
        {
            ConsentModel consentModel = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                consentModel = await agent.GetPatientConsentStatusAsync(deviceID, hiModel);
            }
            return consentModel;
        }

        /// <summary>
        /// Method to submit a new patient consent form (First Time)
        /// </summary>
        /// <param name="patientName">Mandatory. The name of the patient.</param>
        /// <param name="consentID">The ConsentID to be sent.</param>
        /// <param name="status">The status of the hearing instrument.</param>
        /// <param name="hiModelRight">Mandatory. The right hearing instrument</param>
        /// <param name="hiModelLeft">Mandatory. The left hearing instrument</param>
        /// <param name="deviceID">Optional field. The device ID.</param>
        /// <param name="language">Mandatory. The Language in which the consented to</param>
        /// <param name="optionalConsent">Optional. The existing consents in the device</param>
        /// <param name="countryCode">Mandatory. The ISO country code</param>
        /// <param name="stateCode">Optional. US state code.</param>
        public static async Task<bool> SubmitPatientConsent(string patientName, string consentID, ConsentStatus status, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft, string deviceID, string language, string optionalConsent, string countryCode, string stateCode = null)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                return await agent.SubmitPatientConsent(patientName, consentID, status, hiModelRight, hiModelLeft, deviceID, language, optionalConsent, countryCode, stateCode);
            }
        }

        /// <summary>
        /// Method to update the existing user consent form with Accepted or Decliend state
        /// </summary>
        /// <param name="consentID">Mandatory. Consent ID.</param>
        /// <param name="status">Mandatory. The status that needs to be updated.</param>
        /// <param name="deviceID">Optional field. The device ID</param>
        /// <param name="hiModelRight">Mandatory. The consented hearing instrument Right</param>
        /// <param name="hiModelLeft">>Mandatory. The consented hearing instrument LEft</param>
        public static async Task<bool> UpdatePatientConsent(string consentID, ConsentStatus status, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdatePatientConsent(consentID, status, deviceID, hiModelRight, hiModelLeft);
            }

            return response;
        }

        /// <summary>
        /// Method to update the selection of the optional consents a user has consented to.
        /// </summary>
        /// <param name="consentID">Mandatory. The consentID that needs to be updated</param>
        /// <param name="optionalConsents">Mandatory. The optionalConsents to be updated</param>
        /// <param name="hiModelRight">Mandatory. The right hearing instrument</param>
        /// <param name="hiModelLeft">Mandatory. The left hearing instrument</param>
        public static async Task<bool> UpdateOptionalConsentsAsync(string consentID, string optionalConsents, string deviceID, HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateOptionalConsents(consentID, optionalConsents, deviceID, hiModelRight, hiModelLeft);
            }

            return response;
        }

        /// <summary>
        /// Method to update the Callano pairing information.
        /// </summary>
        /// <param name="pairingInformation">The pairing information Model</param>
        /// <see cref="CallanoPairingInfoModel"/>
        public static async Task<bool> UpdateCallanoPairingInformation(CallanoPairingInfoModel pairingInformation)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateCallanoPairingInformation(pairingInformation);
            }

            return response;
        }

        /// <summary>
        /// Method to get the Latest RFU Releasenotes from the server. Used to show the release notes in the HI Manager
        /// </summary>
        /// <param name="languageCode">Mandatory to preview the release notes on the hearing instrument.</param>
        /// <param name="firmwareVersion">Mandatory to preview the release notes on the hearing instrument.</param>
        /// <param name="hiModelright">Right hearing instrument. Both LEFT and Right HInstrument is mandatory</param>
        /// <param name="hiModelleft">Left hearing instrument. Both LEFT and Right HInstrument is mandatory</param>
        public static async Task<List<RFUReleaseNotesDataModel>> GetRFUReleaseNotesAsync(string languageCode, string firmwareVersion, HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelleft)
        {
            List<RFUReleaseNotesDataModel> response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetRFUReleaseNotesAsync(languageCode, firmwareVersion, hiModelright, hiModelleft);
            }
            return response;
        }

        /// <summary>
        /// Method to mandatorily update the HI RFU status responsce to the cloud service. Should be notified after succesfully Applying and REstarting the HI.
        /// </summary>
        public static async Task<bool> UpdateRFUHIStatusAsync(RemoteFirmwareUpdateDataModel rfuDataModel)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateRFUHIStatusAsync(rfuDataModel);
            }
            return response;
        }

        /// <summary>
        /// Method to Download the RFU Package & Summary, for the received RFU ID. Should always check for the RFUID being matched to obtain the required packages.
        /// </summary>
        /// <param name="rfuID">RFUID whose packages need to be downloaded</param>
        /// <param name="rightHI">Right Hearing Instrument</param>
        /// <param name="leftHI">Left Hearing Instrument</param>
        public static async Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string rfuID, HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            RemoteFirmwareUpdateDataModel response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.DownloadRFUAsync(rfuID, rightHI, leftHI);
            }
            return response;
        }

        /// <summary>
        /// Method to Get the Latest available RFU HI Status for the given Right HI and Left HI. Allows making requests without DeviceID when the user is first time fittig. responce will always contain 2 packages for each HI.
        /// </summary>
        /// <param name="rightHI">The Right HI Model that needs to be FWU'ed</param>
        /// <param name="leftHI">The Left HI Model that needs to be FWU'ed</param>
        /// <param name="DeviceID">Optional DeviceID</param>
        public static async Task<List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI, string DeviceID = null)
        {
            List<RemoteFirmwareUpdateDataModel> response = new List<RemoteFirmwareUpdateDataModel>();
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetRFUHIStatusAsync(rightHI, leftHI, DeviceID);
            }
            return response;
        }

        /// <summary>
        /// Method to obtain the information whether remote firmware update service is currently enabled or not.
        /// </summary>
        public static async Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.IsRemoteFirmwareUpdateServiceAvailableAsync();
            }
            return response;
        }

        /// <summary>
        /// Checks whether a remote firmware update can be done for the given HI
        /// </summary>
        public static async Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.CanPerformRemoteFirmwareUpdateOnGivenHIAsync(hiData);
            }
            return response;
        }

        /// <summary>
        /// Retreives the dispenser contact details
        /// </summary>
        /// <param name="hiModel">The hearing instrument ID of the hearing instrument.</param>
        public static async Task<DispenserModel> GetDispenserContactDetailsAsync(HearingInstrumentDataModel hiModel)
        {
            DispenserModel response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetDispenserContactDetails(hiModel);
            }
            return response;
        }

        /// <summary>
        /// Fetches the fitting rating for the respetive HiModel numbers.
        /// </summary>
        /// <param name="hiModelright">Mandatory field</param>
        /// <param name="hiModelLeft">Mandatory field</param>
        public static async Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft)
        {
            RemoteFineTuningRatingsModel response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetFittingRatingAsync(hiModelright, hiModelLeft);
            }
            return response;
        }

        /// <summary>
        /// Updates the fitting rating for the respective HiModel Numbers.
        /// </summary>
        /// <param name="hiModelright">Mandatory field</param>
        /// <param name="hiModelLeft">Mandatory field</param>
        /// <param name="updateData">Mandatory field.</param>
        public static async Task<bool> UpdateFittingRatingAsync(HearingInstrumentDataModel hiModelright, HearingInstrumentDataModel hiModelLeft, RemoteFineTuningRatingsModel updateData)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.UpdateFittingRatingAsync(hiModelright, hiModelLeft, updateData);
            }
            return response;
        }

        /// <summary>
        /// Method used to get the client license for the application.
        ///<see cref="AppLicenseRequestModel"/>
        /// </summary>
        /// <remarks>Used to Activate/renew license for the application</remarks>
        /// <param name="request">Application license request model.</param>
        public static async Task<string> GetClientLicenseAsync(AppLicenseRequestModel request)
        {
            string response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.GetClientLicenseAsync(request);
            }
            return response;
        }

        /// <summary>
        /// Updates the Client Licence
        /// </summary>
        /// <remarks>Must send the expired license.</remarks>
        /// <param name="expiredLicense">Expired License</param>
        public static async Task<string> RenewClientLicenseAsync(string expiredLicense)
        {
            string response = null;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.RenewClientLicenseAsync(expiredLicense);
            }
            return response;
        }

        /// <summary>
        /// Method to check if the Telekey service is enabled or not
        /// </summary>
        /// <param name="hiModel">Mandatory field.</param>
        public static async Task<bool> IsTelekeyEnabledAsync(HearingInstrumentDataModel hiModel)
        {
            bool isTelekeyEnabled = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                isTelekeyEnabled = await agent.IsTelekeyEnabledAsync(hiModel);
            }
            return isTelekeyEnabled;
        }

        /// <summary>
        /// Method to Factory reset the hi instruments.
        /// </summary>
        /// <param name="rightHI">Mandatory field</param>
        /// <param name="leftHI">Mandatory field</param>
        public static async Task<bool> HIFactoryResetAsync(HearingInstrumentDataModel rightHI, HearingInstrumentDataModel leftHI)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                return await agent.HIFactoryResetAsync(rightHI, leftHI);
            }
        }

        /// <summary>
        /// Method to get the HI messages from the server.
        /// </summary>
        /// <param name="hiMsgModel">Mandatory field. The Model of the message.</param>
        public static async Task<HIMessageCollection> GetHIMessagesAsync(HIMessageModel hiMsgModel)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                return await agent.GetHIMessagesAsync(hiMsgModel);
            }
        }

        /// <summary>
        /// Method to update the message status if it has been read.
        /// </summary>
        /// <param name="hiMsgStatusUpdateModel">Mandatory field.</param>
        public static async Task<bool> UpdateHIMessageStatusAsync(HIMessageStatusUpdateModel hiMsgStatusUpdateModel)
        {
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                return await agent.UpdateHIMessageStatusAsync(hiMsgStatusUpdateModel);
            }
        }

        /// <summary>
        /// Method used to send back the self fitting data from the mobile device to the cloud service using the content package data obtained by SetSelfFittingDataNotification notification.
        /// </summary>
        /// <remarks>packageContent from content package data should be passed as it is. </remarks>
        /// <param name="packageContent">Base64 encoded self fitting data.<see cref="CyveZo.XPlatform.CloudCommonData.Models.ContentPackageData.PackageContent"/> <see cref="SelfFittingNotificationModel"/> <see cref="Notification.OnSetSelfFittingData"/>
        /// </param>
        public static async Task<bool> SubmitSelfFittingDataAsync(string packageContent)
        {
            bool response = false;
            using (CloudAgentMobile agent = new CloudAgentMobile())
            {
                SetBaseAddress(agent);
                response = await agent.SubmitSelfFittingDataAsync(packageContent);
            }
            return response;
        }
        #endregion

        #region Helper Methods
        private static void SetBaseAddress(CloudAgentMobile agent)
        {
            if (String.IsNullOrWhiteSpace(_BaseURI))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }

            if (agent != null)
            {
                if (_headers != null && _headers.Any())
                {
                    agent.SetBaseURI(_BaseURI, _headers, _Token);
                    return;
                }
                agent.SetBaseURI(_BaseURI, _Token);
            }
        }
        private static void CloudAgent_OnErrorOccurred(ServiceException exception)
        {
            try
            {
                if (OnErrorCallback != null)
                {
                    Task.Run(() => OnErrorCallback(exception));
                }
            }
            catch (Exception) { }
        }

        private static void CloudAgentMobile_OnTokenChanged(Token token)
        {
            _Token = token;
            OnTokenChanged?.Invoke(token);
        }

        private static void SetDefaultHeaders(string subscriptionKey)
        {
            if (_headers == null)
            {
                _headers = new Dictionary<string, string>();
            }

            if (!_headers.Keys.Any(a => a == "Client_Version"))
            {
                _headers.Add("Client_Version", "APP_3.2");
            }

            if (!_headers.Keys.Any(a => a == "X-GN-API-Version"))
            {
                _headers.Add("X-GN-API-Version", "2020-02-01");
            }

            _headers["X-GN-Subscription-Key"] = subscriptionKey;
        }
        #endregion
    }
}
