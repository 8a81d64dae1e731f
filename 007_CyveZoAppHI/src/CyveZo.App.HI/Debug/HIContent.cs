/*
 * Containers for a settings readout: a list of services, each with a name, a UUID and properties
 * that hold a handle, a raw value and a text form.
 */
using System.Collections.Generic;

namespace CyveZo.App.HI.Debug
{
    /// <summary>
    /// Readout of every property of an instrument, by service (BasePlatform.ReadoutAllSettings).
    /// </summary>
    public class HIContent
    {
        /// <summary>
        /// Getter-only with an initializer, so the list always exists and callers add to it.
        /// </summary>
        public List<ServiceContent> Services { get; } = new List<ServiceContent>();
    }

    public class ServiceContent
    {
        public string Name { get; set; }

        public string UUID { get; set; }

        public List<PropertyContent> Properties { get; } = new List<PropertyContent>();
    }

    public class PropertyContent
    {
        public string Name { get; set; }

        public int Handle { get; set; }

        public string UUID { get; set; }

        public byte[] Value { get; set; }

        public string Content { get; set; }
    }
}
