/*
 * Wraps a platform BLE service for the RemoteCommunication contracts and caches one
 * XBLECharacteristic wrapper per discovered characteristic, so repeated discovery hands back the
 * same wrapper objects. Discovery runs through the owning device's manager Invoker and turns
 * platform BLE exceptions into contract exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.BLE;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Exceptions;

namespace BLE.XPlatform.RemoteCommunication {

  internal class XBLEService : IBleService {

    private readonly XBLEDevice owner;
    private readonly IBLEService service;

    private List<IBleCharacteristic> characteristics = new List<IBleCharacteristic>();
    private List<IBleService> includedServices = new List<IBleService>();

    public XBLEService(XBLEDevice aOwner, IBLEService aService) {
      owner = aOwner;
      service = aService;
    }

    public Uuid Uuid {
      get {
        return new Uuid(service.UUID);
      }
    }

    public IBleDevice Device {
      get { return owner; }
    }

    public IReadOnlyList<IBleCharacteristic> Characteristics {
      get { return characteristics; }
    }

    public IReadOnlyList<IBleService> IncludedServices {
      get { return includedServices; }
    }

    public async Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids) {

      return await (owner.BleManager as XBLEManager).Invoker.Invoke(async () => {
        try {
          if (uuids.Length > 0) {
            var found = characteristics.FindAll(e => uuids.Contains(e.Uuid));

            // The cache answers only when every requested uuid is already wrapped; asking for two
            // uuids with one cached goes back to the platform, and a repeated uuid such as A, A
            // never matches the count.
            if (found.Count == uuids.Length) {
              return found;
            }
          }

          foreach (var ch in (await service.DiscoverCharacteristics(uuids.Select(e => e.Value).ToList()))) {
            // Wraps only characteristics not yet cached, so existing wrapper instances are kept.
            if (!characteristics.Any(e => ch.UUID == e.Uuid.Value)) {
              characteristics.Add(new XBLECharacteristic(this, ch));
            }
          }

          // With no uuids given, the whole cache is returned; otherwise only the requested ones.
          return uuids.Length > 0 ? characteristics.FindAll(e => uuids.Contains(e.Uuid)) : characteristics;
        }
        catch (BLEDeviceDisconnectedException e) {
          // A disconnect becomes NotConnectedException; any other platform BLE failure becomes
          // BleCommandException carrying the original message.
          throw new NotConnectedException("Disconnected", e);
        }
        catch (BLEDeviceException e) {
          throw new BleCommandException(e.Message, e);
        }
      });
    }

    public Task<IEnumerable<IBleService>> DiscoverIncludedServices() {
      return Task.FromResult(includedServices.AsEnumerable());
    }
  }
}
