using System;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// A command from the Central. Its response carries the same <see cref="Id"/>.
    /// </summary>
    public abstract class CommandBase
    {
        public Guid Id { get; set; }

        [JsonIgnore]
        public virtual MessageType CommandType => new MessageType(GetType().Name, MessageOwner.Ble);

        public override string ToString() => $"{CommandType}: Id={Id}";
    }
}
