namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The name of a command or event on the wire and who it is for.
    /// </summary>
    public sealed class MessageType
    {
        public MessageType(string name, MessageOwner messageOwner)
        {
            Name = name;
            MessageOwner = messageOwner;
        }

        public string Name { get; }

        public MessageOwner MessageOwner { get; }

        public override string ToString() => Name;
    }
}
