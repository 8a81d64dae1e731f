using System.Linq;
using CyveZo.App.HI.DataStructures;

namespace CyveZo.App.HI.Fit
{
    /// <summary>
    /// The fitting data packet read apart: length, header, firmware version and flags, then length-type-value
    /// records of the types the advertisement service data uses.
    /// </summary>
    public class ParsedFittingData
    {
        private const int HeaderLength = 4;
        private const byte FitFittingDataType = 0x13;

        public ParsedFittingData(byte[] data)
        {
            var records = data != null && data.Length > HeaderLength ? LTVParser.Parse(data.Skip(HeaderLength).ToArray()) : null;
            byte[] record = null;
            records?.TryGetValue(FitFittingDataType, out record);
            HiModelData = new HiModelData(record);
        }

        public HiModelData HiModelData { get; }
    }
}
