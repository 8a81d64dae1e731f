/*
 * Reads and writes per-user settings through extension methods on IPersistenceManager: whether the
 * entry flow is done, the bimodal lock-in side, the left and right locked-in instrument
 * identifiers, device bond states, the model version, and a byte block for each instrument. Values
 * are kept as bools, ints or strings under fixed keys, and the enums are stored with ToString and
 * read back with Enum.Parse. Lock-in state spans three kinds of key: the two identifiers, a
 * "bind." bond entry named after each identifier, and a status flag. ClearLockInInstruments
 * removes all three together. Instrument storage is held as one base64 string, and a slice is
 * written by reading the whole block, overwriting part of it and saving it back.
 */
using System;
using System.Linq;
using BLE;
using Persistence;
using CyveZo.App.Common;
using CyveZo.App.HI.GN;
using CyveZo.App.Tracing;

namespace Model
{
    public static class ModelPersistenceSettingsExtension
    {
        private const string LockedInInstrumentsStatus = "users.locked.in.instruments";
        private const string BimodalLockedInKey = "users.bimodal.locked.in";
        private const string ModelVersionKey = "users.model.version";

        /// <summary>
        /// Turns empty into null so the lock-in getters give a single "absent" value;
        /// LockedInInstruments compares only against null and relies on this.
        /// </summary>
        public static string EmptyToNull(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return value;
        }

        public static bool EntryFlowCompleted(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool("settings.entry.flow.completed");
        }

        public static void EntryFlowCompleted(this IPersistenceManager persistenceManager, bool completed)
        {
            persistenceManager.SetUserSetting("settings.entry.flow.completed", completed);
        }

        public static BimodalSide BimodalLockedIn(this IPersistenceManager persistenceManager)
        {
            string side = persistenceManager.GetUserSettingAsString(BimodalLockedInKey);
            if (string.IsNullOrEmpty(side))
                return BimodalSide.None;

            // Enum.Parse throws if the stored text names no BimodalSide member, so only values
            // written by the setter below are expected here.
            return (BimodalSide) Enum.Parse(typeof (BimodalSide), side);
        }

        public static void BimodalLockedIn(this IPersistenceManager persistenceManager, BimodalSide side)
        {
            persistenceManager.SetUserSetting(BimodalLockedInKey, side.ToString());
        }

        public static string LockInLeftInstrument(this IPersistenceManager persistenceManager)
        {
            return EmptyToNull(persistenceManager.GetUserSettingAsString("model.locked.in.hi.left"));
        }

        /// <summary>
        /// Null or empty deletes the key instead of storing an empty string, so the getter then
        /// returns null.
        /// </summary>
        public static void LockInLeftInstrument(this IPersistenceManager persistenceManager, string value)
        {
            if (string.IsNullOrEmpty(value))
                persistenceManager.DeleteUserSetting("model.locked.in.hi.left");
            else
                persistenceManager.SetUserSetting("model.locked.in.hi.left", value);
        }

        public static string LockInRightInstrument(this IPersistenceManager persistenceManager)
        {
            return EmptyToNull(persistenceManager.GetUserSettingAsString("model.locked.in.hi.right"));
        }

        public static void LockInRightInstrument(this IPersistenceManager persistenceManager, string value)
        {
            if (string.IsNullOrEmpty(value))
                persistenceManager.DeleteUserSetting("model.locked.in.hi.right");
            else
                persistenceManager.SetUserSetting("model.locked.in.hi.right", value);
        }

        public static void ClearLockInInstruments(this IPersistenceManager persistenceManager)
        {
            // The bond entries must be deleted before the identifiers are cleared, because each
            // key is built from the identifier still stored. For example, a left identifier "abc"
            // deletes "bind.abc". With no identifier stored, null interpolates as empty and the
            // key is just "bind.".
            persistenceManager.DeleteUserSetting($"bind.{LockInLeftInstrument(persistenceManager)}");
            persistenceManager.DeleteUserSetting($"bind.{LockInRightInstrument(persistenceManager)}");
            persistenceManager.LockInLeftInstrument(null);
            persistenceManager.LockInRightInstrument(null);
            persistenceManager.SetUserSetting(LockedInInstrumentsStatus, false);
        }

        public static BLEBondState GetDeviceBondState(this IPersistenceManager persistenceManager, IBLEDevice device)
        {
            // A missing or empty entry counts as NONE; a value that no BLEBondState member names
            // makes Enum.Parse throw.
            var value = persistenceManager.GetUserSettingAsString($"bind.{device.UUID}");
            if (!string.IsNullOrEmpty(value))
                return (BLEBondState) Enum.Parse(typeof (BLEBondState), value);

            return BLEBondState.NONE;
        }

        public static void SetDeviceBondState(this IPersistenceManager persistenceManager, BLEBondState bondedState, Guid uuid)
        {
            persistenceManager.SetUserSetting($"bind.{uuid}", bondedState.ToString());
        }

        /// <summary>
        /// The getters already turn empty into null, so the IsNullOrEmpty tests act as null checks
        /// here.
        /// </summary>
        public static bool AnyLockedInInstruments(this IPersistenceManager persistenceManager)
        {
            return !string.IsNullOrEmpty(persistenceManager.LockInLeftInstrument()) || !string.IsNullOrEmpty(persistenceManager.LockInRightInstrument());
        }

        /// <summary>
        /// Counts the sides that have a stored identifier, from 0 to 2: both sides gives 2, either
        /// side alone gives 1, neither gives 0.
        /// </summary>
        public static int LockedInInstruments(this IPersistenceManager persistenceManager)
        {
            bool hasLeft = persistenceManager.LockInLeftInstrument() != null;
            bool hasRight = persistenceManager.LockInRightInstrument() != null;

            if (hasLeft)
            {
                if (!hasRight)
                    return 1;

                return 2;
            }

            if (!hasRight)
                return 0;

            return 1;
        }

        public static bool UsesLockedInInstrument(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool(LockedInInstrumentsStatus);
        }

        /// <summary>
        /// False does more than clear the flag: it also removes both identifiers and their bond
        /// entries. True only sets the flag.
        /// </summary>
        public static void UsesLockedInInstrument(this IPersistenceManager persistenceManager, bool usesLockedIn)
        {
            if (!usesLockedIn)
            {
                persistenceManager.ClearLockInInstruments();
                return;
            }

            persistenceManager.SetUserSetting(LockedInInstrumentsStatus, usesLockedIn);
        }

        public static void ModelVersion(this IPersistenceManager persistenceManager, int version)
        {
            persistenceManager.SetUserSetting(ModelVersionKey, version);
        }

        public static int ModelVersion(this IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsInt(ModelVersionKey);
        }

        /// <summary>
        /// A missing entry yields 512 zero bytes. Shorter decoded data is zero-padded to 512, so
        /// 300 stored bytes gain 212 zeros. Longer data is returned as it is, so the block is never
        /// shorter than 512 bytes.
        /// </summary>
        private static byte[] GetInstrumentStorageFull(this IPersistenceManager persistenceManager, IHearingInstrument instrument)
        {
            var encodedData = persistenceManager.GetUserSettingAsString(instrument.UUID + ".storage");
            byte[] data;
            if (string.IsNullOrEmpty(encodedData))
            {
                data = new byte[512];
            }
            else
            {
                data = Convert.FromBase64String(encodedData);
                if (data.Length < 512)
                    data = data.Concat(new byte[512 - data.Length]).ToArray();
            }
            
            return data;
        }

        public static byte[] GetInstrumentStorage(this IPersistenceManager persistenceManager, IHearingInstrument instrument, int offset)
        {
            GNSelfFittingStorage.ValidateOffsetArgument(offset);
            var data = GetInstrumentStorageFull(persistenceManager, instrument);
            // Reads up to BucketLength bytes, or fewer when the block ends sooner after offset.
            var bytesToRead = Math.Min(GNSelfFittingStorage.BucketLength, data.Length - offset);
            var extractedData = new byte[bytesToRead];
            Array.Copy(data, offset, extractedData, 0, bytesToRead);

            return extractedData;
        }

        public static void SetInstrumentStorage(this IPersistenceManager persistenceManager, IHearingInstrument instrument, int offset, byte[] data)
        {
            GNSelfFittingStorage.ValidateSetArguments(offset, data);
            var existingData = persistenceManager.GetInstrumentStorageFull(instrument);
            // The block is not grown here, so a write that runs past its end makes Array.Copy
            // throw.
            Array.Copy(data, 0, existingData, offset, data.Length);
            // The whole block is encoded again, so bytes outside the written slice keep their
            // earlier values.
            persistenceManager.SetUserSetting(instrument.UUID + ".storage", Convert.ToBase64String(existingData));
        }
    }
}
