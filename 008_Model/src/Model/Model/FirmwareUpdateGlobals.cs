/*
 * Holds the constants 0.0 and 1.0 that bound firmware update progress values.
 */
using CyveZo.App.HI;

namespace Model
{
    public static class FirmwareUpdateGlobals
    {
        public const double ProgressMin = 0.0;
        public const double ProgressMax = 1.0;
    }
}
