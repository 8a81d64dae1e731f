/*
 * Wraps one Android GATT service and caches a wrapper for each characteristic it lists, keyed by
 * UUID, when the object is built. Lookups then read only that cache and return already completed
 * tasks, so no Bluetooth traffic happens here. Disconnected passes the notice to every cached
 * wrapper and then sets the map to null, so it belongs after all lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace BLE.Droid
{
    class BLEDroidService : IBLEService
    {
        private readonly BluetoothGattService _service;
        private readonly BLEDroidDevice _owner;
        Dictionary<Guid, BLEDroidCharacteristics> _characteristics = new Dictionary<Guid, BLEDroidCharacteristics>();

        public BLEDroidService(BLEDroidDevice owner, BluetoothGattService service)
        {
            _owner = owner;
            _service = service;
            // When two characteristics share a UUID, the first one listed is kept and later ones
            // are skipped.
            foreach (BLEDroidCharacteristics d in service.Characteristics.Select((c) => { return new BLEDroidCharacteristics(owner, this, c); }))
            {
                if (!_characteristics.ContainsKey(d.UUID))
                {
                    _characteristics.Add(d.UUID, d);
                }
            }
        }

        #region IBLEService implementation

        public Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID)
        {
            // A null or empty filter returns every cached characteristic as a new list.
            if (characteristicsUUID == null || characteristicsUUID.Count == 0)
            {
                return Task.FromResult<List<IBLECharacteristics>>(new List<IBLECharacteristics>(_characteristics.Values));
            }
            List<IBLECharacteristics> ret = new List<IBLECharacteristics>();
            // Result order follows the request, and UUIDs not in the cache are left out, so asking
            // for three with one unknown yields two.
            foreach (Guid g in characteristicsUUID)
            {
                if (_characteristics.TryGetValue(g, out BLEDroidCharacteristics found))
                {
                    ret.Add(found);
                }
            }
            return Task.FromResult<List<IBLECharacteristics>>(ret);
        }

        public Guid UUID
        {
            get
            {
                // The Java UUID is turned into a .NET Guid through its string form.
                return Guid.Parse(_service.Uuid.ToString());
            }
        }


        public string Name => UUID.ToString();

        public IBLEDevice Device => _owner;
        /// <summary>
        /// Builds a fresh copy on each read, so callers can change it without touching the cache.
        /// </summary>
        public List<IBLECharacteristics> Characteristics => new List<IBLECharacteristics>(_characteristics.Values);

        #endregion

        internal void Disconnected()
        {
            foreach (BLEDroidCharacteristics c in _characteristics.Values)
            {
                c.Disconnected();
            }
            _characteristics = null;
        }
    }
}
