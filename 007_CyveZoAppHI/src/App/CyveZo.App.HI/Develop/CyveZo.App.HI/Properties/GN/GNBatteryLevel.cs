/*
 * Returns the first cached byte as the battery level, or 0 when no data is cached; ToString prints
 * that number.
 */
namespace CyveZo.App.HI.GN
{
    using CyveZo.App.HI.Platform;

    public class GNBatteryLevel : PlatformProperty
    {
        public byte GetBatteryLevel()
        {
            if (this.Data != null && this.Data.Length > 0)
            {
                return this.Data[0];
            }

            return 0;
        }

        public override string ToString()
        {
            return this.GetBatteryLevel().ToString();
        }
    }
}
