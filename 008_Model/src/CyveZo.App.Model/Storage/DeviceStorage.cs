/*
 * A process-wide singleton writes each bond's index and key as JSON into one user setting per
 * device UUID and reads it back the same way. It reaches the persistence manager through Singleton
 * on every call.
 */
using System;
using System.Linq;
using BLE;
using Common;
using CyveZo.App.HI;
using Newtonsoft.Json;
using Persistence;

namespace CyveZo.App.Model.Storage
{
    /// <summary>
    /// Keeps the trusted bond of each instrument (under "trustedbond.&lt;uuid&gt;", beside the bond state the persistence extension keeps under "bind.&lt;uuid&gt;") so that it can be re-established.
    /// </summary>
    public class DeviceStorage
    {
        private const string KeyPrefix = "trustedbond.";
        private static readonly Lazy<DeviceStorage> instance = new Lazy<DeviceStorage>(() => new DeviceStorage());

        private DeviceStorage()
        {
        }

        public static DeviceStorage GetInstance() => instance.Value;

        /// <summary>
        /// .Result blocks until the registered manager is available. The manager is looked up on
        /// each access and not cached.
        /// </summary>
        private static IPersistenceManager Persistence => Singleton.Get<IPersistenceManager>().Result;

        public void SaveTrustedBondInformation(IBLEDevice device, TrustedBondInformation information)
        {
            // Json.NET writes the byte[] key as a base64 string.
            Persistence.SetUserSetting(KeyPrefix + device.UUID, JsonConvert.SerializeObject(new StoredBond { Index = information.Index, Key = information.Key }));
        }

        public TrustedBondInformation? GetTrustedBondInformation(Guid uuid)
        {
            var stored = Persistence.GetUserSettingAsString(KeyPrefix + uuid);
            // A missing setting, or one stored as an empty string, means the device has no stored
            // bond.
            if (string.IsNullOrEmpty(stored))
            {
                return null;
            }
            var bond = JsonConvert.DeserializeObject<StoredBond>(stored);
            return new TrustedBondInformation(bond.Index, bond.Key);
        }

        public void ClearTrustedBondInformation()
        {
            // Which keys the wildcard matches is up to the persistence implementation. The
            // StartsWith filter limits deletion to bond keys, for all devices.
            foreach (var setting in Persistence.GetUserSettingsForStringWildCard(KeyPrefix).Where(s => s.Key.StartsWith(KeyPrefix)))
            {
                Persistence.DeleteUserSetting(setting.Key);
            }
        }

        /// <summary>
        /// A plain class with settable properties that Json.NET can fill. Its values are passed to
        /// the TrustedBondInformation constructor.
        /// </summary>
        private class StoredBond
        {
            public int Index { get; set; }
            public byte[] Key { get; set; }
        }
    }
}
