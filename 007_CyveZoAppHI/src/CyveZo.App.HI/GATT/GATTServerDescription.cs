using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.HI.GATT
{
    /// <summary>
    /// The GATT server of a hearing instrument firmware: its services and, for each property class, the
    /// characteristic (and handle) that holds it.
    /// </summary>
    public class GATTServerDescription
    {
        public string Name { get; set; }

        public List<GATTService> Services { get; set; } = new List<GATTService>();

        private IEnumerable<GATTCharacteristic> Characteristics => Services.SelectMany(s => s.Characteristics);

        public GATTCharacteristic LookupCharacteristicsByUUID(Guid uuid)
        {
            return Characteristics.FirstOrDefault(c => new Guid(c.UUID) == uuid);
        }

        public GATTCharacteristic LookupCharacteristicsByRefName(string refName)
        {
            return Characteristics.FirstOrDefault(c => c.RefName == refName);
        }
    }

    public class GATTService
    {
        public string Name { get; set; }
        public string UUID { get; set; }
        public List<GATTCharacteristic> Characteristics { get; set; } = new List<GATTCharacteristic>();
    }

    public class GATTCharacteristic
    {
        private string assemblyName;

        public string Name { get; set; }

        /// <summary>
        /// Full name of the property class
        /// </summary>
        public string RefName { get; set; }

        /// <summary>
        /// Type name the property is created from; the property class in this assembly unless the description names another
        /// </summary>
        public string AssemblyName
        {
            get { return assemblyName ?? $"{RefName}, {typeof(GATTCharacteristic).Assembly.GetName().Name}"; }
            set { assemblyName = value; }
        }

        /// <summary>
        /// Type name of the implementation used on characteristics based (P5) platforms, if it differs
        /// </summary>
        public string P5Impl { get; set; }

        public string UUID { get; set; }

        /// <summary>
        /// Handle of the property on handle based platforms; 0 for a property read as its own characteristic
        /// </summary>
        public int Handle { get; set; }

        public int Size { get; set; }

        public bool Readable { get; set; }
        public bool Writable { get; set; }
        public bool Notifying { get; set; }
        public bool TrustedBondRequired { get; set; }
        public bool SafeWrite { get; set; }
        public bool AutoUpdated { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public GATTService Service { get; internal set; }
    }
}
