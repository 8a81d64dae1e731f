using Newtonsoft.Json;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// A message that answers no command.
    /// </summary>
    public abstract class EventBase
    {
        [JsonIgnore]
        public virtual MessageType EventType => new MessageType(GetType().Name, MessageOwner.Ble);
    }
}
