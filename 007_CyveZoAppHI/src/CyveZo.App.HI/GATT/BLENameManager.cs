/*
 * Maps each platform to a named JSON resource in this assembly and deserializes it on first
 * request. The result is cached per platform, so later calls return the same object. Load also
 * links each characteristic back to its service, because that property is not read from the JSON.
 * The factory creates the manager lazily and declares no dependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json;

namespace CyveZo.App.HI.GATT
{
    /// <summary>
    /// Loads the GATT server descriptions embedded with this assembly (GATT/Descriptions/*.json).
    /// Firmwares that share a server layout share one description.
    /// </summary>
    public class BLENameManager : IGATTDescriptionManager
    {
        private readonly Dictionary<GATTDescriptionPlatform, GATTServerDescription> descriptions = new Dictionary<GATTDescriptionPlatform, GATTServerDescription>();

        public Task<GATTServerDescription> Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                var description = JsonConvert.DeserializeObject<GATTServerDescription>(reader.ReadToEnd());
                // Service is marked JsonIgnore, so this back-link must be set after deserializing,
                // or every characteristic's Service stays null.
                foreach (var service in description.Services)
                {
                    foreach (var characteristic in service.Characteristics)
                    {
                        characteristic.Service = service;
                    }
                }
                return Task.FromResult(description);
            }
        }

        public async Task<GATTServerDescription> GetDescription(GATTDescriptionPlatform platform)
        {
            // The lock is taken twice rather than held throughout, because C# does not allow an
            // await inside a lock statement.
            lock (descriptions)
            {
                if (descriptions.TryGetValue(platform, out var known))
                {
                    return known;
                }
            }

            var name = $"CyveZo.App.HI.GATT.Descriptions.{DescriptionOf(platform)}.json";
            var description = await Load(typeof(BLENameManager).Assembly.GetManifestResourceStream(name));
            lock (descriptions)
            {
                // Assigns through the indexer rather than Add, so a value stored in the meantime
                // by another call is overwritten instead of throwing.
                descriptions[platform] = description;
            }
            return description;
        }

        private static string DescriptionOf(GATTDescriptionPlatform platform)
        {
            switch (platform)
            {
                // Palpatine4 and both Palpatine5 variants share one description. Every platform
                // not listed falls through to Palpatine6.
                case GATTDescriptionPlatform.Palpatine4:
                case GATTDescriptionPlatform.Palpatine5:
                case GATTDescriptionPlatform.Palpatine5UniCorn:
                    return "Palpatine5";
                case GATTDescriptionPlatform.Palpatine6DFU:
                    return "Palpatine6DFU";
                case GATTDescriptionPlatform.NonGN:
                    return "NonGN";
                default:
                    return "Palpatine6";
            }
        }
    }

    public class BLENameManagerFactory : IManagerFactory
    {
        public Task<object> CreateInstance()
        {
            return Task.FromResult<object>(new BLENameManager());
        }

        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Lazy;
    }
}
