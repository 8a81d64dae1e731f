using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Common;
using CyveZo.App.Common.DataStructures;
using CyveZo.App.HI.Debug;
using CyveZo.App.HI.GATT;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Data of a characteristic changed (notification)
    /// </summary>
    public delegate void DataChanged(Guid uuid, byte[] data);

    /// <summary>
    /// Connection state of a platform changed
    /// </summary>
    public delegate void ConnectionStateChanged(IHIPlatform platform, HIPlatformConnectionState state);

    /// <summary>
    /// Progress of reading several properties
    /// </summary>
    public delegate void HIProgressReading(IHIPlatform platform, int completed, int total);

    /// <summary>
    /// A hearing instrument reached through a connected BLE device: its properties, connection state and security.
    /// </summary>
    public interface IHIPlatform
    {
        IBLEDevice Device { get; }
        GATTServerDescription ServerDescription { get; }
        HIInterfaceType InterfaceType { get; set; }
        IHIPlatformDebugHook DebugHook { get; set; }
        bool IsInitialized { get; }
        AsyncLock SecurityBufferLock { get; }

        Task InitializePlatform(IBLEDevice device, GATTServerDescription serverDescription);

        HIPlatformConnectionState State { get; }
        event ConnectionStateChanged OnConnectionStateChanged;
        event TrustedConnectionLost OnLostTrustedConnection;
        event MessageIntegrityCheckError OnMessageIntegrityCheckError;
        bool Enabled { get; set; }
        Task DisablePlatform();
        Task ResumePlatform();

        bool HasSupport(Guid uuid);
        void AddListener(Guid uuid, DataChanged listener);
        void RemoveListener(Guid uuid, DataChanged listener);
        Task<byte[]> GetData(Guid uuid);
        Task SetData(Guid uuid, byte[] data);
        Task Read(IHIProperty[] properties, HIProgressReading progress = null, CancellationToken cancellationToken = default(CancellationToken));
        Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners);
        Task<T> Get<T>() where T : IHIProperty;
        Task<IHIProperty> GetProperty(Type property);

        HIPlatformTrustedBondMethod TrustedBondMethod { get; }
        Task<uint> GetPasscodeAttemptsLeft();
        Task<HIPlatformBatteryLevel> GetBatteryLevel();
        Task<TrustedBondInformation> CreateTrustedBondUsingBoot(CancellationToken cancellationToken);
        Task CreateTrustedBondForDFU();
        Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode);
        Task CancelCreateTrustedBond();
        Task EstablishTrustedBond(TrustedBondInformation information);
        DateTime TrustedBondStarted { get; }
        TrustedBondInformation? CurrentTrustedBondInformation { get; }
        bool InTrustedBondCreation { get; }
        bool MICEnabled { get; }

        Task<HIContent> ReadoutAllSettings();
        Task<IEnumerable<PlatformOS>> GetSupportedDirectStreamingPlatformOS();
        Task<bool> IsAshaStreamingSupported();
    }

    /// <summary>
    /// Creates the platform of each connected hearing instrument and keeps it while it is used.
    /// </summary>
    public interface IHIPlatformDeviceManager
    {
        Task<IHIPlatform> Connect(IBLEDevice device, List<Guid> serviceUUIDs, CancellationToken token = default(CancellationToken));
        IHIPlatform Get(IBLEDevice device);
        void Disconnect(IHIPlatform platform);
        void Disconnect(IBLEDevice device);
    }

    /// <summary>
    /// Hooks for debugging the security of a platform: keys and traffic in clear.
    /// </summary>
    public interface IHIPlatformDebugHook
    {
        byte[] AppKey(int version, int index, byte[] key);
        void Encrypt(byte[] plain, byte[] cipher);
        void Decrypt(byte[] cipher, byte[] plain);
        byte[] HIIDTransform(byte[] hikey);
    }

    /// <summary>
    /// Encrypts and decrypts the traffic of a platform with its session keys.
    /// </summary>
    public interface IDeEncoder
    {
        void SetKeys(byte[] decryptKey, byte[] encryptKey, bool resetCounters);
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
        byte[] GetAppBaseKey(int version, int index);
        IHIPlatformDebugHook DebugHook { get; set; }
    }

    /// <summary>
    /// What the app keeps of a trusted bond to re-establish it: the index the instrument gave it and the shared key.
    /// </summary>
    public struct TrustedBondInformation
    {
        public TrustedBondInformation(int index, byte[] key)
        {
            Index = index;
            Key = key;
        }

        public int Index { get; }
        public byte[] Key { get; }
    }

    public class PlatformAlreadyInitializedException : Exception
    {
    }
}
