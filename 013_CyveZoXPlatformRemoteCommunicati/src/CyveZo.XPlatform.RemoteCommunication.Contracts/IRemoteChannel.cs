using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
    /// <summary>
    /// The transport between Peripheral and Central: carries serialized packets both ways.
    /// </summary>
    public interface IRemoteChannel
    {
        /// <summary>
        /// Raised with each packet that arrives from the other side.
        /// </summary>
        event EventHandler<string> DataReceived;

        /// <summary>
        /// Sends one packet to the other side.
        /// </summary>
        Task SendAsync(string data);
    }
}
