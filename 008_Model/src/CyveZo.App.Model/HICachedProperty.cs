/*
 * Wraps one hearing-instrument property of type T so it can sit in the platform tree and be
 * persisted: the strategy and cached byte value are serialized, while the platform and wrapped
 * property are not. AttachPlatform fetches the wrapped property from the platform on the first
 * call only, and later calls just swap the platform. Until that first fetch, Lookup and Map find
 * nothing and ValueChanged clears the cached bytes. ValueChanged copies the wrapped property's
 * Data into the cached value.
 */
using Common.Logging;
using Newtonsoft.Json;
using CyveZo.App.HI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model
{
    internal class HICachedProperty<T> : IPlatformHolder
        where T: class, IHIProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HICachedProperty<T>>();

        public string Name { get { return (wrapped as IHIProperty)?.Name; } set { } }
        public IHIPlatform Platform { get { return platform; } }

        // Restored from PersistenceLayer
        public HICachedPropertyStrategy Strategy { get { return strategy; } set { strategy = value; } }
        public byte[] CachedValue { get { return currentValue; } set { currentValue = value; } }
        public IPlatformHolder[] Children { get { return null; } set {} }

        public HICachedProperty()
        {
        }

        public HICachedProperty(HICachedPropertyStrategy s)
        {
            strategy = s;
        }

        [JsonIgnore]
        private IHIPlatform platform;
        [JsonIgnore]
        private T wrapped;
        private byte[] currentValue;
        private HICachedPropertyStrategy strategy;

        public async Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument)
        {
            platform = hiPlatform;
            if (wrapped == null)
            {
                wrapped = (T) await platform.GetProperty(typeof(T));
            }
        }

        public S Lookup<S>() where S : class, IHIProperty
        {
            return wrapped as S;
        }

        /// <summary>
        /// Matches only the exact type T, so base or derived types yield null.
        /// </summary>
        public IPlatformHolder LookupProperty(System.Type t)
        {
            if (typeof(T) == t)
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Returns a one-item list when the property is present and the callback accepts it,
        /// otherwise an empty list, never null.
        /// </summary>
        public List<IHIProperty> Map(MapMethod mapMethod)
        {
            if (wrapped != null)
            {
                if (mapMethod(this, wrapped))
                {
                    return new List<IHIProperty> { wrapped };
                }
            }
            return new List<IHIProperty>();
        }

        public void ValueChanged()
        {
            logger.Debug("Changed value");
            // Becomes null when no property has been fetched yet.
            currentValue = wrapped?.Data;
        }
    }
}
