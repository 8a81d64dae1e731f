/*
 * Caches one GATT characteristic's bytes for a platform and routes reads, writes and change
 * notifications for it. Initialize must run first, since the other members use the stored platform
 * and UUID. A default UUID leaves the property detached: reads return null, writes store nothing,
 * and no platform listener is registered. Reads and writes go through the BasePlatform operation
 * queue when UseQueue is set, and straight to InternalRead or InternalWrite otherwise. A platform
 * listener exists only while OnPropertyChanged has subscribers.
 */
namespace CyveZo.App.HI.Platform
{
    using System;
    using System.Threading.Tasks;
    using global::Common.Logging;
    using CyveZo.App.HI.GATT;
    using CyveZo.App.HI.SafePlatform;
    using CyveZo.App.Tracing;
    using global::Common;

    public class PlatformProperty : IHIProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<PlatformProperty>();

        private readonly ITracer _tracer;

        #region Fields

        private Guid uuid;

        /// <summary>
        /// Backing buffer for Data; subclasses that read it directly see the stored array, not a
        /// copy.
        /// </summary>
        protected byte[] internalData;

        protected IHIPlatform platform;

        /// <summary>
        /// Holds the subscribers added through OnPropertyChanged; while it is non-empty, the
        /// platform listener for the UUID stays registered.
        /// </summary>
        protected event PropertyChanged onPropertyChanged;

        #endregion

        #region Constructors and Finalizer

        public PlatformProperty()
        {
            // Waits synchronously for the tracer task, so construction blocks until Singleton
            // provides an ITracer.
            var retVal = Singleton.Get<ITracer>();
            retVal.Wait();

            _tracer = retVal.Result;
        }

        /// <summary>
        /// Stores the platform, name and UUID that every later call uses, and completes at once.
        /// </summary>
        public virtual Task Initialize(IHIPlatform platform, string name, Guid uuid = default(Guid))
        {
            this.platform = platform;
            this.uuid = uuid;
            this.Name = name;
            this.UUID = uuid;

            return Task.FromResult(true);
        }

        #endregion

        #region Events

        public event PropertyChanged OnPropertyChanged
        {
            add
            {
                AddListener(value);
            }

            remove
            {
                RemoveListener(value);
            }
        }

        public event PropertyChanged OnPropertyWritten;

        #endregion

        #region Properties

        public IHIPlatform Platform => platform;

        public Guid UUID { get; private set; }

        public string Name { get; internal set; }

        public virtual byte[] Data
        {
            get
            {
                if (this.internalData == null)
                {
                    return null;
                }

                // Both the getter and the setter copy the array, so callers cannot change the
                // cached bytes by editing an array they passed in or got back.
                return (byte[])this.internalData.Clone();
            }

            internal set
            {
                this.internalData = value != null ? (byte[])value.Clone() : null;
            }
        }

        public bool Readable
        {
            get
            {
                // Readable, Notifying and Writable each look the UUID up in the server description
                // and return false when no characteristic matches.
                GATTCharacteristic characteristics = this.platform.ServerDescription.LookupCharacteristicsByUUID(this.uuid);
                return characteristics != null && characteristics.Readable;
            }
        }

        public bool Notifying
        {
            get
            {
                GATTCharacteristic characteristics = this.platform.ServerDescription.LookupCharacteristicsByUUID(this.uuid);
                return characteristics != null && characteristics.Notifying;
            }
        }

        public virtual async Task<byte[]> Read()
        {
            byte[] retVal;
            var con = this.platform as BasePlatform;
            // Queued reads are handed to Operations.InvokeRead with the device, UUID and type
            // name; otherwise InternalRead runs at once.
            if (con != null && con.UseQueue)
            {
                retVal = (byte[])await con.Operations.InvokeRead(
                    this.platform.Device,
                    this.uuid,
                    this.GetType().Name,
                    new SafeAction<object>(
                        async () => {
                            return await this.InternalRead();
                        }));
            }
            else
            {
                retVal = await this.InternalRead();
            }

            // A null result, such as from a detached property, leaves the previously cached Data
            // in place.
            if (retVal != null)
            {
                this.Data = retVal;
            }

            return retVal;
        }

        public virtual async Task<byte[]> InternalRead()
        {
            logger.Trace($"{this.platform.Device.UUID} >>> InternalRead {this.GetType().FullName}");

            // The default UUID means there is no characteristic to read, so null is returned
            // without calling the platform.
            if (this.uuid == default(Guid))
            {
                return null;
            }

            // DecodeData is the hook subclasses override to transform the raw bytes; the base
            // returns them unchanged.
            byte[] retVal = this.DecodeData(await this.platform.GetData(this.uuid));

            logger.Trace($"{this.platform.Device.UUID} <<< InternalRead {this.GetType().FullName}");
            return retVal;
        }

        internal virtual byte[] DecodeData(byte[] bytes)
        {
            return bytes;
        }

        public bool Writable
        {
            get
            {
                GATTCharacteristic characteristics = this.platform.ServerDescription.LookupCharacteristicsByUUID(this.uuid);
                return characteristics != null && characteristics.Writable;
            }
        }

        public virtual bool PreventNotification
        {
            get
            {
                return true;
            }
        }

        public virtual async Task Write(byte[] data)
        {
            var con = this.platform as BasePlatform;
            // Writing a GNCurrentActiveProgram turns UseQueue on for the platform. Because the
            // flag is only ever ORed, it stays on for all later reads and writes of any property
            // on that platform.
            if (con != null)
            {
                // Make sure our Active program writes are written on the queue.
                con.UseQueue = con.UseQueue || this is GN.GNCurrentActiveProgram;
            }

            if (con != null && con.UseQueue)
            {
                await con.Operations.InvokeWrite(
                    this.platform.Device,
                    this.uuid,
                    this.GetType().Name,
                    new SafeAction<object>(
                        async () => {
                            await this.InternalWrite(data);
                            return null;
                        }));
            }
            else
            {
                await this.InternalWrite(data);
            }

            // OnPropertyWritten fires after the write completes, whether queued or direct; a
            // listener's exception is logged as an error and not passed to the caller.
            try
            {
                this.OnPropertyWritten?.Invoke(this);
            }
            catch(Exception exc)
            {
                logger.Error(exc, "Unhandled Exception when notify property written listeners");
            }
        }

        public virtual async Task InternalWrite(byte[] data)
        {
            string operationName = "PlatformProperty.InternalWrite";

            _tracer.Log("ProgramChange", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");

            logger.Trace($"{this.platform.Device.UUID} >>> InternalWrite {this.GetType().FullName}");

            // Data is cached before SetData is awaited, so it already holds the new bytes while
            // the platform write is in progress.
            if (this.uuid != default(Guid))
            {
                this.Data = data;
                await this.platform.SetData(this.uuid, data);
            }

            logger.Trace($"{this.platform.Device.UUID} <<< InternalWrite {this.GetType().FullName}");

            _tracer.Log("ProgramChange", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
        }

        /// <summary>
        /// Lets subclasses raise OnPropertyChanged directly; exceptions from subscribers are logged
        /// as warnings and swallowed.
        /// </summary>
        protected void NotifyListeners(IHIProperty property)
        {
            try
            {
                this.onPropertyChanged?.Invoke(property);
            }
            catch(Exception exc)
            {
                logger.Warn(exc, "Unhandled Exception when notify property changed listeners");
            }
        }

        private void AddListener(PropertyChanged changed)
        {
            this.onPropertyChanged += changed;

            // Only the first subscriber registers DataChanged with the platform, so later
            // subscriptions add no second platform listener.
            if (this.uuid != default(Guid) && this.onPropertyChanged.GetInvocationList().Length == 1)
            {
                this.platform.AddListener(this.uuid, DataChanged);
            }
        }

        private void RemoveListener(PropertyChanged changed)
        {
            this.onPropertyChanged -= changed;

            if (this.uuid != default(Guid))
            {
                // Removing the last delegate sets the event field to null, which is why null
                // counts as empty; the platform listener is dropped at that point.
                if (this.onPropertyChanged == null || this.onPropertyChanged.GetInvocationList().Length == 0)
                {
                    this.platform.RemoveListener(this.uuid, DataChanged);
                }
            }
        }

        protected virtual void DataChanged(Guid uuid, byte[] newValue)
        {
            // Data is updated even when nobody subscribes, so later getters see the notified
            // bytes.
            this.Data = newValue;
            if (this.onPropertyChanged != null)
            {
                BasePlatform plat = this.platform as BasePlatform;
                if (plat != null)
                {
                    // On a BasePlatform, the operation queue's ShouldNotify decides whether
                    // subscribers hear this change; other platforms always notify.
                    if (plat.Operations.ShouldNotify(this))
                    {
                        this.onPropertyChanged(this);
                    }
                }
                else
                {
                    this.onPropertyChanged(this);
                }
            }
        }

        /// <summary>
        /// Hook for subclasses on device disconnect; GNAllGainData uses it to clear its cached
        /// Data.
        /// </summary>
        internal virtual void DeviceDisconnected()
        {
            // Do nothing method, implemented by subclasses of PlatformProperty.
        }

        internal virtual void Disconnected()
        {
            // Unregisters the platform listener if any subscriber remains, then drops all
            // subscribers, so a later subscription registers the listener again.
            if (this.onPropertyChanged != null && this.onPropertyChanged.GetInvocationList().Length != 0)
            {
                this.platform.RemoveListener(this.uuid, DataChanged);
            }

            this.onPropertyChanged = null;
        }
        #endregion
    }
}
