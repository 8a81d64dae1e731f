using System.IO;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GATT
{
    /// <summary>
    /// This GATT server description manager is used to load gatt servers from
    /// embedded files. There are stock firmware files to choose from
    /// or you can load your own
    /// </summary>
    public interface IGATTDescriptionManager
    {
        /// <summary>
        /// Load a GATT server from a given stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task<GATTServerDescription> Load(Stream stream);
        
        /// <summary>
        /// Get the associate gatt server from a stock prebuilt firmware
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        Task<GATTServerDescription> GetDescription(GATTDescriptionPlatform platform);
    }

}
