using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Common;
using Common.Logging;
using CyveZo.App.HI.Direct;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.HI.RetryPolicies;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Platform of the instruments (P6, Dooku, Mystique, and DFU mode) whose properties are reached by handle through
    /// one command characteristic and one notify characteristic, once a trusted bond protects the traffic.
    ///
    /// Command:      [operation, handle (LE16), payload]; Write carries the value, Notify 01 or 00 to start or stop.
    /// Response:     [operation | 0x80, handle (LE16), status, payload]; status 0 is success, else a HIPlatformException code.
    /// Notification: [Notify, handle (LE16), value].
    /// Payloads of properties that need the trusted bond travel encrypted with the session keys.
    ///
    /// Trusted bond: the app reads the challenge (20 bytes of HI identity, 16 bytes nonce) and derives the session keys
    /// from it, the app base key, the passcode (passcode method), the instrument's public key (when its security
    /// capabilities say so) and the shared app key (re-establishing); it writes the authentication to the challenge
    /// characteristic, and the instrument notifies there its answer: [result, shared index].
    /// </summary>
    internal class HandleBasedPlatform : BasePlatform
    {
        /// <summary>
        /// Set in the operation byte of every response; OnNotify clears it to match the pending
        /// command.
        /// </summary>
        private const byte ResponseFlag = 0x80;
        /// <summary>
        /// After this many milliseconds without an answer, Invoke throws TimeoutBLEException.
        /// </summary>
        private const int ResponseTimeoutMs = 10000;
        /// <summary>
        /// After this many milliseconds without an answer, the bond throws
        /// TrustedBondTimeoutException.
        /// </summary>
        private const int TrustedBondTimeoutMs = 10000;
        /// <summary>
        /// Connect type sent in the authentication: boot, passcode or shared key.
        /// </summary>
        private const byte ConnectTypeBoot = 0;
        private const byte ConnectTypePasscode = 1;
        private const byte ConnectTypeSharedKey = 2;
        /// <summary>
        /// Bit of the third security capabilities byte; when set, the instrument's public key feeds
        /// the session keys.
        /// </summary>
        private const byte CapabilityHIPublicKey = 0x01;

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HandleBasedPlatform>();

        private readonly bool dfuMode;
        private readonly byte[] baseKey;
        private readonly List<Guid> serviceUuids;
        /// <summary>
        /// Only one command may be outstanding, because response and pendingOperation hold a single
        /// answer.
        /// </summary>
        private readonly AsyncLock commandLock = new AsyncLock();
        private readonly OutstandingWait response = new OutstandingWait();
        private readonly TrustedBondOutstandingWait trustedBondWait = new TrustedBondOutstandingWait();
        private readonly Dictionary<Guid, IBLECharacteristics> characteristics = new Dictionary<Guid, IBLECharacteristics>();

        private IBLECharacteristics commandCharacteristic;
        private IBLECharacteristics notifyCharacteristic;
        private MicSecurityConfiguration micConfiguration;
        /// <summary>
        /// Passes data unchanged until ReInitializeAfterReconnect installs the AES encoder.
        /// </summary>
        private IDeEncoder encoder = new PassthroughDeEncoder();
        /// <summary>
        /// -1 when no command waits; otherwise (operation &lt;&lt; 16) | handle, e.g. operation 2
        /// on handle 0x0013 gives 0x00020013. A parsed message never yields -1, so nothing matches
        /// while idle.
        /// </summary>
        private int pendingOperation = -1;
        private bool trusted;
        private TrustedBondInformation? currentTrustedBondInformation;

        public HandleBasedPlatform(bool dfuMode, byte[] baseKey, List<Guid> serviceUuids)
        {
            this.dfuMode = dfuMode;
            this.baseKey = baseKey;
            this.serviceUuids = serviceUuids;
        }

        internal override HIPlatformConnectionState InitialConnectedState => HIPlatformConnectionState.Connected;

        public override TrustedBondInformation? CurrentTrustedBondInformation => currentTrustedBondInformation;

        public override bool InTrustedBondCreation => trustedBondWait.InProcess;

        public override bool MICEnabled => micConfiguration?.MicEnabled() ?? false;

        #region Connection

        internal override async Task ReInitializeAfterReconnect()
        {
            // Characteristics and trust belong to the previous connection and must be found again.
            characteristics.Clear();
            trusted = false;
            // Discovers the configured services and those of the server description; Union drops
            // duplicates.
            var services = serviceUuids.Union(serverDescription.Services.Select(s => new Guid(s.UUID))).ToList();
            foreach (var service in await device.DiscoverServices(services))
            {
                foreach (var characteristic in await service.DiscoverCharacteristics())
                {
                    characteristics[characteristic.UUID] = characteristic;
                }
            }

            // Both characteristics of the mode must be among those discovered.
            commandCharacteristic = Characteristic(dfuMode ? BLEConstants.DFUCommand : BLEConstants.GNCommand);
            notifyCharacteristic = Characteristic(dfuMode ? BLEConstants.DFUNotify : BLEConstants.GNNotify);
            notifyCharacteristic.OnCharacteristicChanged += OnNotify;

            // The MIC configuration must be initialized first: the encoder takes its MicEnabled
            // value.
            micConfiguration = new MicSecurityConfiguration(this, Characteristic(BLEConstants.FirmwareRevision), Characteristic(BLEConstants.FitProtocolConfig));
            await micConfiguration.InitializeAsync();
            encoder = new AESDeEncoder(baseKey, micConfiguration.MicEnabled()) { DebugHook = DebugHook };

            if (!dfuMode && serverDescription.LookupCharacteristicsByRefName(typeof(GNHIType).FullName) != null)
            {
                var hiType = await Get<GNHIType>();
                await hiType.Read();
                // Only raises None to Passcode; a method already chosen is kept.
                if (TrustedBondMethod == HIPlatformTrustedBondMethod.None && hiType.GetPasscodeEnabled())
                {
                    TrustedBondMethod = HIPlatformTrustedBondMethod.Passcode;
                }
            }

            // The instrument forgets notifications with the connection, so every existing listener
            // is registered again. ToList takes a snapshot of the keys.
            foreach (var uuid in listeners.Keys.ToList())
            {
                AddDeviceListener(uuid);
            }
        }

        /// <summary>
        /// Null when the characteristic was not discovered.
        /// </summary>
        private IBLECharacteristics Characteristic(Guid uuid)
        {
            return characteristics.TryGetValue(uuid, out var characteristic) ? characteristic : null;
        }

        internal override void Disconnected()
        {
            // Wakes any waiting command or bond so it throws a disconnect now instead of waiting
            // out its timeout.
            trusted = false;
            response.Disconnected = true;
            response.Handle.Set();
            trustedBondWait.Disconnected = true;
            trustedBondWait.Handle.Set();
            base.Disconnected();
        }

        internal override void Disconnect()
        {
            // Null before the first ReInitializeAfterReconnect.
            if (notifyCharacteristic != null)
            {
                notifyCharacteristic.OnCharacteristicChanged -= OnNotify;
            }
            characteristics.Clear();
            base.Disconnect();
        }

        #endregion Connection

        #region Handle protocol

        public async Task WriteDataToCommandInterface(byte[] data)
        {
            await commandCharacteristic.Write(data, true);
        }

        private async Task<byte[]> Invoke(PlatformHandleOperation operation, GATTCharacteristic gc, byte[] payload = null)
        {
            using (await commandLock.LockAsync())
            {
                // 0x81 is the same code the instrument returns when it drops trust.
                if (gc.TrustedBondRequired && !trusted)
                {
                    throw new HIPlatformException(device, 0x81);
                }

                // Header is operation then handle low byte, high byte: handle 0x1234 gives 0x34,
                // 0x12. Only Write payloads of trusted-bond characteristics are encrypted; a null
                // payload becomes empty.
                var command = new[] { (byte)operation, (byte)gc.Handle, (byte)(gc.Handle >> 8) }
                    .Concat(operation == PlatformHandleOperation.Write && gc.TrustedBondRequired ? encoder.Encrypt(payload) : payload ?? new byte[0]).ToArray();

                // State is reset and pendingOperation set before the write, so an answer arriving
                // before the wait starts is kept and no previous answer is read.
                response.Handle.Reset();
                response.Success = false;
                response.Disconnected = false;
                pendingOperation = ((int)operation << 16) | gc.Handle;
                await WriteDataToCommandInterface(command);
                // Waits on a pool thread so the caller's thread is not blocked; returns on Set or
                // after the timeout.
                await Task.Run(() => response.Handle.WaitOne(ResponseTimeoutMs));
                // Cleared so a late answer is not taken for the next command.
                pendingOperation = -1;

                // A disconnect is reported before the missing answer it caused.
                if (response.Disconnected)
                {
                    throw new BLEDeviceDisconnectedException(device);
                }
                if (!response.Success)
                {
                    throw new TimeoutBLEException(device, $"No answer to {operation} of {gc.Name}");
                }
                if (response.ErrorCode != 0)
                {
                    // Trust lost on the instrument: cleared so later trusted commands fail at
                    // once, and listeners are told only once.
                    if (response.ErrorCode == 0x81 && trusted)
                    {
                        trusted = false;
                        NotifyLostTrustedConnection();
                    }
                    throw new HIPlatformException(device, response.ErrorCode);
                }
                return response.Result;
            }
        }

        /// <summary>
        /// Everything the instrument sends on the notify characteristic, in the order it sent it.
        /// </summary>
        private void OnNotify(IBLECharacteristics characteristic)
        {
            var message = characteristic.Data;
            // The raw message reaches PlatformNotify before any parsing, even when too short to
            // parse.
            if (properties.TryGetValue(typeof(PlatformNotify).FullName, out var raw) && raw is PlatformNotify notify)
            {
                notify.Data = message;
            }
            // Shorter than operation plus handle: nothing else to do.
            if (message.Length < 3)
            {
                return;
            }

            var operation = message[0] & ~ResponseFlag;
            var handle = message[1] | (message[2] << 8);
            var gc = serverDescription.Services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Handle == handle);
            if ((message[0] & ResponseFlag) != 0)
            {
                // Only the answer to the pending command with a status byte counts; others are
                // dropped and the wait times out.
                if (pendingOperation == ((operation << 16) | handle) && message.Length >= 4)
                {
                    var payload = message.Skip(4).ToArray();
                    response.ErrorCode = message[3];
                    // Decrypted only on success for a trusted-bond characteristic with a payload;
                    // error payloads and unknown handles stay raw.
                    response.Result = message[3] == 0 && gc != null && gc.TrustedBondRequired && payload.Length > 0 ? encoder.Decrypt(payload) : payload;
                    // Result fields are filled before the signal so the waiter reads them
                    // complete.
                    response.Success = true;
                    response.Handle.Set();
                }
            }
            else if (operation == (int)PlatformHandleOperation.Notify && gc != null)
            {
                var value = message.Skip(3).ToArray();
                NotifyListeners(new Guid(gc.UUID), gc.TrustedBondRequired ? encoder.Decrypt(value) : value);
            }
        }

        private void NotifyListeners(Guid uuid, byte[] data)
        {
            if (listeners.TryGetValue(uuid, out var current))
            {
                // Snapshot, so a listener may unsubscribe while being called.
                foreach (var listener in current.ToList())
                {
                    listener(uuid, data);
                }
            }
        }

        #endregion Handle protocol

        #region Properties

        public override async Task<byte[]> GetData(Guid uuid)
        {
            var gc = serverDescription.LookupCharacteristicsByUUID(uuid) ?? throw new HIUnsupportedException(device);
            // Handle 0 means the characteristic is reached directly over GATT, not through the
            // command interface.
            if (gc.Handle == 0)
            {
                var characteristic = Characteristic(uuid) ?? throw new HIUnsupportedException(device);
                await characteristic.Read();
                return characteristic.Data;
            }
            return await Invoke(PlatformHandleOperation.Read, gc);
        }

        public override async Task SetData(Guid uuid, byte[] data)
        {
            var gc = serverDescription.LookupCharacteristicsByUUID(uuid) ?? throw new HIUnsupportedException(device);
            if (gc.Handle == 0)
            {
                var characteristic = Characteristic(uuid) ?? throw new HIUnsupportedException(device);
                await characteristic.Write(data, gc.SafeWrite);
                return;
            }
            await Invoke(PlatformHandleOperation.Write, gc, data);
        }

        /// <summary>
        /// Callers cannot await this; only BLEDeviceException is caught and logged.
        /// </summary>
        internal override async void AddDeviceListener(Guid uuid)
        {
            var gc = serverDescription.LookupCharacteristicsByUUID(uuid);
            try
            {
                if (gc.Handle == 0)
                {
                    Characteristic(uuid).OnCharacteristicChanged += CharacteristicChanged;
                }
                else
                {
                    await Invoke(PlatformHandleOperation.Notify, gc, new byte[] { 1 });
                }
            }
            catch (BLEDeviceException e)
            {
                logger.Warn(e, "{0} could not start notifications of {1}", device.UUID, gc.Name);
            }
        }

        internal override async void RemoveDeviceListener(Guid uuid)
        {
            var gc = serverDescription.LookupCharacteristicsByUUID(uuid);
            try
            {
                if (gc.Handle == 0)
                {
                    // Gone with the connection once the platform disconnected.
                    if (Characteristic(uuid) != null)
                    {
                        Characteristic(uuid).OnCharacteristicChanged -= CharacteristicChanged;
                    }
                }
                else
                {
                    await Invoke(PlatformHandleOperation.Notify, gc, new byte[] { 0 });
                }
            }
            catch (BLEDeviceException e)
            {
                logger.Warn(e, "{0} could not stop notifications of {1}", device.UUID, gc.Name);
            }
        }

        internal override async Task InitializeProperty(string name, bool create = true, bool force = false)
        {
            var gc = serverDescription.LookupCharacteristicsByRefName(name);
            if (gc == null)
            {
                // Unknown names are recorded as null.
                properties[name] = null;
                return;
            }
            // An existing property is never replaced; with create false nothing is built.
            if (!properties.ContainsKey(name) && create)
            {
                var property = CreateProperty(gc);
                // A null property is not stored, so a later call tries again.
                if (property != null)
                {
                    await property.Initialize(this, gc.Name, new Guid(gc.UUID));
                    properties[name] = property;
                }
            }
        }

        /// <summary>
        /// Null entries are skipped but still counted, so progress reaches the array length.
        /// Cancellation is checked before each read, not during it.
        /// </summary>
        public override async Task Read(IHIProperty[] properties, HIProgressReading progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            int completed = 0;
            foreach (var property in properties ?? new IHIProperty[0])
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (property != null)
                {
                    await property.Read();
                }
                progress?.Invoke(this, ++completed, properties.Length);
            }
        }

        public override Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners)
        {
            // Each call adds the handlers again.
            foreach (var property in properties)
            {
                property.OnPropertyChanged += changeListeners;
            }
            return Task.FromResult<object>(null);
        }

        #endregion Properties

        #region Security

        public override async Task<uint> GetPasscodeAttemptsLeft()
        {
            // Without the characteristic or its data, 0 attempts are reported; one byte limits the
            // count to 255.
            var characteristic = Characteristic(BLEConstants.GNPasscodeAttemptsLeft);
            if (characteristic == null)
            {
                return 0;
            }
            await characteristic.Read();
            return characteristic.Data.Length > 0 ? (uint)characteristic.Data[0] : 0u;
        }

        public override async Task<TrustedBondInformation> CreateTrustedBondUsingBoot(CancellationToken cancellationToken)
        {
            var policy = new WaitForBootRetryPolicy(cancellationToken, null);
            // Holds the bond of the last attempt that ran, or the default if none did.
            var information = default(TrustedBondInformation);
            await policy.Run(WaitForBoot, async (sharedSecret, token) =>
            {
                information = await CreateTrustedBond(ConnectTypeBoot, null, null);
                return 0;
            });
            return information;
        }

        /// <summary>
        /// The instrument waits to be booted before it bonds: be ready for it to come back.
        /// </summary>
        private async Task WaitForBoot(CancellationToken cancellationToken)
        {
            // The state changes before waiting so the instrument's reconnect is validated.
            State = HIPlatformConnectionState.ValidatingConnection;
            await WaitForConnect(cancellationToken);
        }

        /// <summary>
        /// In DFU mode the instrument takes no session keys: the certificate of the package vouches for what it is sent.
        /// </summary>
        public override Task CreateTrustedBondForDFU()
        {
            if (!dfuMode)
            {
                return base.CreateTrustedBondForDFU();
            }
            State = HIPlatformConnectionState.TrustedConnected;
            return Task.CompletedTask;
        }

        public override Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode)
        {
            return CreateTrustedBond(ConnectTypePasscode, passcode, null);
        }

        public override Task EstablishTrustedBond(TrustedBondInformation information)
        {
            return CreateTrustedBond(ConnectTypeSharedKey, null, information);
        }

        private async Task<TrustedBondInformation> CreateTrustedBond(byte connectType, string passcode, TrustedBondInformation? established)
        {
            var challengeCharacteristic = Characteristic(BLEConstants.GNTrustedAppChallenge) ?? throw new CannotCreateTrustedBondException(device);
            // Only creating a new bond counts as in process; re-establishing does not.
            trustedBondWait.InProcess = established == null;
            TrustedBondStarted = DateTime.Now;
            try
            {
                var capabilities = Characteristic(BLEConstants.GNSecurityCap);
                await capabilities.Read();
                // The capabilities need at least three bytes: two for the key handler, the third
                // for flags.
                var keyHandler = new P6TrustKeyHandler(capabilities.Data[0], capabilities.Data[1]);

                await challengeCharacteristic.Read();
                var challenge = challengeCharacteristic.Data;
                // Challenge, passcode, public key and shared key must all be set before
                // GenerateKeys.
                keyHandler.UpdateChallenge(challenge, encoder);
                if (passcode != null)
                {
                    // The first 20 bytes of the challenge are the HI identity.
                    keyHandler.SetPasscode(challenge.Take(20).ToArray(), passcode);
                }
                if ((capabilities.Data[2] & CapabilityHIPublicKey) != 0)
                {
                    var publicKey = Characteristic(BLEConstants.GNPublicKey);
                    await publicKey.Read();
                    keyHandler.SetHIPublicKey(publicKey.Data);
                }
                if (established.HasValue)
                {
                    keyHandler.SetSharedAppKey(established.Value.Key);
                }
                keyHandler.GenerateKeys(encoder);

                // Reset and subscribed before the write, so an early answer is not missed.
                trustedBondWait.Handle.Reset();
                trustedBondWait.Success = false;
                trustedBondWait.Disconnected = false;
                challengeCharacteristic.OnCharacteristicChanged += OnTrustedBondAnswer;
                // A new bond sends index 0; re-establishing sends the stored index.
                await challengeCharacteristic.Write(keyHandler.GenerateAuth(encoder, connectType, (byte)(established.HasValue ? established.Value.Index : 0)), true);
                await Task.Run(() => trustedBondWait.Handle.WaitOne(TrustedBondTimeoutMs));

                if (trustedBondWait.Disconnected)
                {
                    throw new BLEDeviceDisconnectedException(device);
                }
                if (!trustedBondWait.Success)
                {
                    throw new TrustedBondTimeoutException(device);
                }
                // Throws for any result code other than success.
                AuthException.ThrowAuthExceptionOnCode(device, trustedBondWait.ErrorCode);

                trusted = true;
                // A new bond takes its shared index from the answer's second byte and keeps its
                // own copy of the key.
                currentTrustedBondInformation = established ?? new TrustedBondInformation(trustedBondWait.Result[0], (byte[])keyHandler.SharedAppKey.Clone());
                if (established == null)
                {
                    // Re-establishing keeps the current method.
                    TrustedBondMethod = HIPlatformTrustedBondMethod.TrustedBondCreated;
                }
                trustedBondWait.InProcess = false;
                State = HIPlatformConnectionState.TrustedConnected;
                return currentTrustedBondInformation.Value;
            }
            finally
            {
                // Runs also on failure, so the next bond starts without a stale handler or flag.
                challengeCharacteristic.OnCharacteristicChanged -= OnTrustedBondAnswer;
                trustedBondWait.InProcess = false;
            }
        }

        private void OnTrustedBondAnswer(IBLECharacteristics characteristic)
        {
            var answer = characteristic.Data;
            // An empty answer is ignored and the bond times out.
            if (answer.Length > 0)
            {
                trustedBondWait.ErrorCode = answer[0];
                trustedBondWait.Result = answer.Skip(1).ToArray();
                trustedBondWait.Success = true;
                trustedBondWait.Handle.Set();
            }
        }

        #endregion Security
    }
}
