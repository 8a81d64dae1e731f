/*
 * Converts between raw bytes and GainInfoBLE through GainDataUtility. Reading decodes the current
 * Data with the P4P5 layout, and writing encodes a GainInfoBLE and sends it through Write. The
 * virtual flags report which frequency selectors this layout supports, and subclasses can override
 * them together with the conversions.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.BaseTypes;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNGainData : PlatformProperty
    {
        public virtual bool MiddleSupported { get { return false; } }

        public virtual bool CutoffFrequencySelectorSupported { get { return true; } }

        public virtual bool CrossoverFrequencySelectorsSupported { get { return false; } }

        public virtual GainInfoBLE GetGainInfo()
        {
            return GainDataUtility.CreateGainInfoFromGainDataP4P5(Data);
        }

        public virtual Task SetGainInfo(GainInfoBLE value)
        {
            return Write(GainDataUtility.CreateGainDataFromGainInfo(value));
        }

        public override string ToString()
        {
            return GetGainInfo().ToString();
        }
    }
}
