/*
 * Represents one service of a remote device and caches the characteristics found for it.
 * DiscoverCharacteristics serializes callers with an async lock, asks the manager to find only the
 * UUIDs not yet cached, and then blocks on a background thread until the shared event is set.
 * OnCharacteristicsDiscoveryCompleted sets the event after parsing a reply, and Disconnected sets
 * it so waiters stop early. If neither happens, the timeout ends the wait. Results always come
 * from the cache, so any requested UUID that was not found is simply left out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace BLE.Remote
{
    internal class RemoteBLEService : IBLEService
    {
        #region Private fields
        RemoteBLEManager manager;
        RemoteBLEDevice owner;

        /// <summary>
        /// Keeps each Reset, request and wait cycle on the shared handle to one caller at a time;
        /// otherwise a second caller could reset the handle after the first caller's reply had
        /// already set it.
        /// </summary>
        AsyncLock discoverLock = new AsyncLock();
        /// <summary>
        /// Manual reset keeps the handle signalled until the next Reset, so a reply that arrives
        /// before WaitOne still releases the wait.
        /// </summary>
        EventWaitHandle discoverCharacteristicsHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        List<IBLECharacteristics> characteristics = new List<IBLECharacteristics>();
        #endregion

        #region Constructors

        internal RemoteBLEService(RemoteBLEManager manager, RemoteBLEDevice owner, Guid serviceUUID)
        {
            this.manager = manager;
            this.owner = owner;
            UUID = serviceUUID;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Linear search of the cache that returns the first match, or null when the UUID is not
        /// cached.
        /// </summary>
        IBLECharacteristics GetCharacteristics(Guid uuid)
        {
            foreach (IBLECharacteristics c in characteristics)
            {
                if (c.UUID.Equals(uuid))
                    return c;
            }

            return null;
        }

        #endregion

        #region IBLEService implementation
        public async Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = null)
        {
            using (await discoverLock.LockAsync())
            {
                // After this line, null and an empty list both mean "all characteristics".
                characteristicsUUID = characteristicsUUID ?? new List<Guid>();

                var searchingFor = new List<Guid>();
                if (characteristicsUUID != null)
                {
                    foreach (Guid o in characteristicsUUID)
                    {
                        if (GetCharacteristics(o) == null)
                            searchingFor.Add(o);
                    }
                }

                // Reset runs before any request is sent, so a signal left over from an earlier
                // discovery cannot release this wait at once.
                discoverCharacteristicsHandle.Reset();
                // Skips the manager when every requested UUID is already cached; for example,
                // asking for {A,B} with both cached returns at once. An "all" request always goes
                // to the manager.
                if (characteristicsUUID != null && characteristicsUUID.Count > 0 && searchingFor.Count == 0)
                    return MapRequestedToFoundCharacteristics(characteristicsUUID);

                manager.DiscoverCharacteristics(this, searchingFor);

                // The WaitOne result is ignored, so after a timeout whatever is cached is
                // returned, possibly a partial list.
                return await Task.Run(() =>
                {
                    discoverCharacteristicsHandle.WaitOne(RemoteSettings.DISCOVER_TIMEOUT);

                    return MapRequestedToFoundCharacteristics(characteristicsUUID);
                });
            }
        }

        /// <summary>
        /// A null or empty request returns a copy of the whole cache. Otherwise the result follows
        /// request order and skips misses; for example, {A,C} with only A cached gives [A].
        /// </summary>
        private List<IBLECharacteristics> MapRequestedToFoundCharacteristics(List<Guid> characteristicsUUID)
        {
            List<IBLECharacteristics> fullfilled = new List<IBLECharacteristics>();
            if (characteristicsUUID == null || characteristicsUUID.Count == 0)
                fullfilled.AddRange(characteristics);
            else
            {
                foreach (Guid o in characteristicsUUID)
                {
                    IBLECharacteristics characteristicsFound = GetCharacteristics(o);
                    if (characteristicsFound != null)
                        fullfilled.Add(characteristicsFound);
                }
            }
            return fullfilled;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Reads a 4-byte count, then for each entry a UUID and 4-byte property flags, with
        /// integers read in machine byte order. It advances position by ref so the caller can keep
        /// parsing, and it skips UUIDs that are already cached.
        /// </summary>
        internal void OnCharacteristicsDiscoveryCompleted(byte[] bytes, ref int position)
        {
            int discoverInfoLength = BitConverter.ToInt32(bytes, position);
            position += 4;

            for (int i = 0; i < discoverInfoLength; i++)
            {
                Guid characteristicsUUID = MarshallingUtility.DeserializeUUID(bytes, ref position);
                BLEProperty properties = (BLEProperty)(ulong)BitConverter.ToInt32(bytes, position);
                position += 4;

                if (GetCharacteristics(characteristicsUUID) == null)
                    characteristics.Add(new RemoteBLECharacteristics(manager, owner, this, characteristicsUUID, properties));
            }

            // Signals only after the cache is updated, so the waiting discovery maps from the
            // complete list.
            discoverCharacteristicsHandle.Set();
        }

        internal void Disconnected()
        {
            // Releases any pending discovery before the characteristics are told about the
            // disconnect.
            discoverCharacteristicsHandle.Set();

            foreach (IBLECharacteristics iCharacteritic in characteristics)
            {
                RemoteBLECharacteristics remoteChar = iCharacteritic as RemoteBLECharacteristics;
                remoteChar.Disconnected();   
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Returns the live cached list, not a copy.
        /// </summary>
        public List<IBLECharacteristics> Characteristics => characteristics;

        public string Name => UUID.ToString();

        public Guid UUID { get; private set; }

        public IBLEDevice Device => owner;

        #endregion
    }
}
