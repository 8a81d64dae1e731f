/*
 * Builds a hearing-instrument identity from a device's advertisement data, running the work
 * through the owning manager's Invoker. The plain lookup passes a not-charging state and a private
 * label of 0 to the overridable creation method. A device that is not an XBLEDevice yields a null
 * identity rather than an error.
 */
using System;
using System.Threading.Tasks;
using static Common.Logging.LogProvider;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;
using Brand = CyveZo.XPlatform.BleIdentifier.Brand;
using DeviceConfiguration = CyveZo.XPlatform.BleIdentifier.DeviceConfiguration;

namespace BLE.XPlatform.RemoteCommunication {
  
  public class XBLEHearingInstrumentProvider : IHearingInstrumentIdentityProvider, IDisposable {
    private static readonly Common.Logging.ILogger Logger = LogManager.GetLogger<XBLEHearingInstrumentProvider>();

    private readonly XBLEManager _owner;

    public XBLEHearingInstrumentProvider(XBLEManager manager) {
      _owner = manager;
    }

    public Task<HearingInstrumentIdentity> GetHearingInstrumentIdentity(IBleDevice device) {
      return CreateHearingInstrumentIdentity(device, false, 0);
    }

    public virtual Task<HearingInstrumentIdentity> CreateHearingInstrumentIdentity(IBleDevice device, bool isCharging, int privateLabel) {
      return _owner.Invoker.Invoke(() => {
        var xbleDevice = device as XBLEDevice;

        if (xbleDevice != null) {
          var data = xbleDevice.AdvertisementPackage;

          var hiSerial = data.SerialnumberAsText;
          var brand = (Brand)data.Brand;
          var hwPlatform = data.HardwarePlatform;
          // The advertised receiver config is shifted down by one before the cast, so an
          // advertised 1 maps to enum value 0; an advertised 0 becomes -1, which the unchecked
          // byte cast turns into 255.
          var configuration = (DeviceConfiguration)(byte)(data.DeviceReceiverConfig - 1);
          Logger.Debug("AdvertisementPackage.FirmwareVersion={0}", data.FirmwareVersion);

          // Side is passed as 1 for left and 0 otherwise, and the numeric ids and options are cast
          // to int to fit the identity's constructor.
          return Task.FromResult(new HearingInstrumentIdentity(hiSerial, (int)data.ProductId, (int)data.LastFittedId, brand, data.FirmwareVersion,
                                                               hwPlatform, configuration, data.IsLeftSide ? 1 : 0, (int)data.OwnNetworkId, (int)data.OtherNetworkId,
                                                               isCharging, (int)data.DeviceOptions, privateLabel, data.RieDetectData));
        }
        // Any other device type gets a completed task holding null instead of an exception.
        return Task.FromResult<HearingInstrumentIdentity>(null);
      });
    }

    public void Dispose() {
      // intentionally do nothing since all required actions are done when the manager is disposed
    }
  }
}
