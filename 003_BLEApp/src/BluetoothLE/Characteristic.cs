using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BLE
{
    public class BLECharacteristics : IBLECharacteristics
    {
        private readonly BLEWriteCallback _writeCallback;
        private readonly BLEReadCallback _readCallback;

        private byte[] _data;

        public event CharacteristicChanged OnCharacteristicChanged;

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>The service.</value>
        public IBLEService Service { get; internal set; }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid UUID { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                OnCharacteristicChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public BLEProperty Properties { get; internal set; }


        public List<IBLEDescriptor> Descriptors { get; private set; }

        public BLECharacteristics(Guid uuid, BLEProperty properties, BLEReadCallback readCallback, BLEWriteCallback writeCallback, string name = null, params BLEDescriptor[] descriptors)
        {
            UUID = uuid;
            Properties = properties;
            _readCallback = readCallback;
            _writeCallback = writeCallback;
            Name = name ?? uuid.ToString();
            Descriptors = descriptors.ToList<IBLEDescriptor>();
        }

        /// <summary>
        /// Discovers the descriptors.
        /// </summary>
        /// <returns>The descriptors.</returns>
        public Task<List<IBLEDescriptor>> DiscoverDescriptors()
        {
            return Task.FromResult(Descriptors);
        }

        /// <summary>
        /// Read this instance.
        /// </summary>
        public async Task<BLEStatusCode> Read()
        {
            if (Properties.HasFlag(BLEProperty.Read))
            {
                var data = await _readCallback?.Invoke(this);
                Data = data;
                return BLEStatusCode.SUCCESS;
            }

            return BLEStatusCode.FAILED;
        }

        /// <summary>
        /// Write the specified data.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="reliable">If set to <c>true</c> reliable.</param>
        public async Task<BLEStatusCode> Write(byte[] data, bool reliable = false)
        {
            // check the base properties are supported
            if (!Properties.HasFlag(BLEProperty.WriteWithoutResponse) &&
                !Properties.HasFlag(BLEProperty.Write))
                return BLEStatusCode.FAILED;

            await _writeCallback?.Invoke(this, data);
            return BLEStatusCode.SUCCESS;
        }

        public async Task<BLEStatusCode> Write(DataToWrite dateSource, bool reliable = false)
        {
            // check the base properties are supported
            if (!Properties.HasFlag(BLEProperty.WriteWithoutResponse) &&
                !Properties.HasFlag(BLEProperty.Write))
                return BLEStatusCode.FAILED;

            await _writeCallback?.Invoke(this, dateSource());
            return BLEStatusCode.SUCCESS;
        }
    }
}
