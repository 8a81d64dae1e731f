/*
 * Decides whether message integrity checking (MIC) applies to a platform. InitializeAsync must run
 * first: it reads the firmware characteristic to parse a version. It then reads the fit protocol
 * characteristic and builds a GNMessageIntegrityCheck from its first byte, or from 0 when that
 * characteristic is absent. MicEnabled then combines a static SDK switch, whether both
 * characteristics exist, the platform's MIC flag, and a product check by interface type, firmware
 * major version or OTC service.
 */
using System;
using System.Threading.Tasks;
using BLE;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.XPlatform.Transform.Parsers;

namespace CyveZo.App.HI
{
    public class MicSecurityConfiguration : PlatformProperty
    {
        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<MicSecurityConfiguration>();
        private readonly IHIPlatform _owner;
        private readonly IBLECharacteristics _firmwareCharacteristic;
        private readonly IBLECharacteristics _fitProtocolCharacteristic;
        /// <summary>
        /// Null until ReadFitProtocolConfigCharacteristicAsync runs; IsPlatformSupportingMic and
        /// ToString dereference it, so they need InitializeAsync to have completed.
        /// </summary>
        private GNMessageIntegrityCheck _gnMessageIntegrityCheck;
        /// <summary>
        /// Stays null when the characteristic is missing or its text does not parse.
        /// </summary>
        private Version _firmwareVersion;
        private const int Hassium1_1_MajorVersion = 9;

        /// <summary>
        /// Static, so one switch applies to every instance in the process.
        /// </summary>
        public static bool SdkSupportsMic { get; set; } = true;

        private bool IsPlatformSupportingMic => _gnMessageIntegrityCheck.MicEnabled;

        public MicSecurityConfiguration(IHIPlatform owner, IBLECharacteristics firmwareCharacteristic, IBLECharacteristics fitProtocolCharacteristic)
        {
            _owner = owner;
            _firmwareCharacteristic = firmwareCharacteristic;
            _fitProtocolCharacteristic = fitProtocolCharacteristic;
        }

        public async Task InitializeAsync()
        {
            await ReadFirmwareCharacteristicAsync();
            await ReadFitProtocolConfigCharacteristicAsync();
        }

        /// <summary>
        /// Returns true only when the SDK switch is on, both characteristics exist, the platform
        /// flag is set, and at least one product check passes.
        /// </summary>
        public bool MicEnabled()
        {
            //check SDK version
            if (SdkSupportsMic)
            {
                //Check firmware characteristic
                if (_firmwareCharacteristic == null || _fitProtocolCharacteristic == null)
                {
                    return false;
                }

                //check protocol version
                if (IsPlatformSupportingMic)
                {
                    if (IsHassium1_1_OrNewer())
                    {
                        return true;
                    }
                    if (IsMystique())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsHassium1_1_OrNewer()
        {
            // Any interface type ordered after Palpantine6Shining passes. Dooku2 passes only with
            // a parsed major version of at least 9, so 9.0 passes, 8.5 fails and an unparsed
            // version fails.
            return (_owner.InterfaceType > HIInterfaceType.Palpantine6Shining) || (_owner.InterfaceType == HIInterfaceType.Dooku2 && _firmwareVersion != null && !(_firmwareVersion.Major < Hassium1_1_MajorVersion));
        }

        private bool IsMystique()
        {
            // True when the device's service list contains the OTC service UUID.
            return _owner.Device.Services.FindIndex(x=> x.UUID == BLEConstants.OTCService) != -1;
        }

        private async Task ReadFirmwareCharacteristicAsync()
        {
            if (_firmwareCharacteristic != null)
            {
                await _firmwareCharacteristic.Read();
                // The characteristic bytes are decoded as UTF-8 text before being parsed as a
                // version.
                if (DeviceFirmwareVersionParser.TryParseFirmwareVersionString(System.Text.Encoding.UTF8.GetString(_firmwareCharacteristic.Data, 0, _firmwareCharacteristic.Data.Length), out _firmwareVersion))
                {
                    logger.Trace("Parsed firmware {0}", new global::Common.Logging.LogArgumentDeferred(()=>_firmwareVersion));
                }
                else
                {
                    logger.Trace("Unable to parse firmware");
                }
            }
            else
            {
                logger.Trace("Unable to read Firmware Characteristic");
            }
        }

        private async Task ReadFitProtocolConfigCharacteristicAsync()
        {
            if (_fitProtocolCharacteristic != null)
            {
                await _fitProtocolCharacteristic.Read();
                logger.Trace("fitProtocolConfig {0}",new global::Common.Logging.LogArgumentDeferred(()=> BitConverter.ToString(_fitProtocolCharacteristic.Data)));
                // Only the first byte of the value is used to build the check.
                _gnMessageIntegrityCheck = new GNMessageIntegrityCheck(_fitProtocolCharacteristic.Data[0]);
                logger.Trace("Message Integrity Check state {0}", _gnMessageIntegrityCheck.CompatibilityState);
            }
            else
            {
                // An absent characteristic is treated as the byte value 0.
                _gnMessageIntegrityCheck = new GNMessageIntegrityCheck(0);
                logger.Trace("Message Integrity Check not supported by HI firmware");
            }
            
        }

        public override string ToString()
        {
            return $"HI MIC Mode: {_gnMessageIntegrityCheck.CompatibilityState}";
        }
    }
}
