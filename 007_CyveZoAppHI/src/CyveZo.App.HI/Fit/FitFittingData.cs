using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Fit
{
    /// <summary>
    /// The fitting data packet: length, header, firmware version, flags, then length-type-value records
    /// (see LTVParser). The model keeps it as it is read.
    /// </summary>
    public class FitFittingData : PlatformProperty
    {
        public ParsedFittingData ParsedData => new ParsedFittingData(Data);
    }
}
