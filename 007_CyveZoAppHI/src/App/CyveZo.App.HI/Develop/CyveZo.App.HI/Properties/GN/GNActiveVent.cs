/*
 * Reads and writes a one-byte vent setting and logs each access with the device UUID;
 * ActiveVentStatus is true for any nonzero value.
 */
namespace CyveZo.App.HI.GN
{
    using System.Threading.Tasks;
    using CyveZo.App.HI.Platform;
    using global::Common.Logging;

    public class GNActiveVent : PlatformProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNActiveVent>();

        public byte GetActiveVent()
        {
            if (this.Data != null && this.Data.Length > 0)
            {
                logger.Trace("Get Active Vent is "
                    + this.Data[0] + " on " + this.platform.Device.UUID);
                return this.Data[0];
            }

            return 0;
        }

        public async Task SetActiveVent(byte activeVent)
        {
            logger.Trace("Set Active Vent to " + activeVent + " on " + this.platform.Device.UUID);

            // The buffer takes the characteristic's declared size, or one byte when no
            // characteristic matches the UUID; only the first byte is set and the rest stay zero.
            byte[] buffer = new byte[this.platform.ServerDescription.LookupCharacteristicsByUUID(UUID)?.Size ?? 1];
            buffer[0] = activeVent;

            await Write(buffer);
        }

        public override string ToString()
        {
            return this.GetActiveVent().ToString();
        }

        public bool ActiveVentStatus => this.GetActiveVent() != 0;
    }
}
