using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
    /// <summary>
    /// Turns a <see cref="CommandRoot"/> into the text sent over an <see cref="IRemoteChannel"/> and back.
    /// </summary>
    public interface IRemoteCommunicationSerializer
    {
        string Serialize(CommandRoot commandRoot, bool formatIndented = false);

        CommandRoot Deserialize(string data);
    }
}
