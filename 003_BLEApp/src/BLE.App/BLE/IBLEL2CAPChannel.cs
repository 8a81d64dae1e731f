using System.IO;
using System.Threading.Tasks;
namespace BLE
{
    public interface IBLEL2CAPChannel
    {
        int PSM { get; }

        /// <summary>
        /// Returns the input stream of data from the channel.
        /// As soon as this is called the process to listen to input is started.
        /// </summary>
        /// <returns>Stream of information from the device to the client</returns>
        Task<Stream> OpenInputStream();

        /// <summary>
        /// Returns the output stream of data from the channel.
        /// </summary>
        /// <returns>Stream of information from the client to the device</returns>
        Task<Stream> OpenOutputStream();
    }
}
