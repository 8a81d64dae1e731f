using Newtonsoft.Json;
using CyveZo.App.HI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// A platform holder, holds platforms and children for interrogation
    /// A holder has a name and a value that is the cached value of the platform property
    /// </summary>
    public interface IPlatformHolder
    {
        string Name { get; set; }
        [JsonIgnore]
        IHIPlatform Platform { get; }
        byte[] CachedValue { get; set; }
        IPlatformHolder[] Children { get; set; }
        HICachedPropertyStrategy Strategy { get; set; }

        Task AttachPlatform(IHIPlatform hiPlatform, HearingInstrument instrument);

        T Lookup<T>() where T : class, IHIProperty;

        IPlatformHolder LookupProperty(Type t);

        List<IHIProperty> Map(MapMethod mapMethod);

        void ValueChanged();
    }
}
