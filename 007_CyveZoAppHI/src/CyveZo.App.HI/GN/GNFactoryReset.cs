/*
 * The caller supplies the full command bytes, which are written unchanged.
 */
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNFactoryReset : PlatformProperty
    {
        private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNFactoryReset>();
        
        public GNFactoryReset() { }
        
        public async Task InitiateFactoryReset(byte[] factoryResetCommand)
        {
            await Write(factoryResetCommand);
        }

        public int GetFactoryResetResponse()
        {
            // The reply is taken from the first byte of the current Data. It is traced, and 0 is
            // returned when no data has arrived.
            if (Data != null)
            {
                _logger.Trace($"Factory reset notification - {Data[0]}");
                return Data[0];
            }
            return 0;
        }
    }
}
