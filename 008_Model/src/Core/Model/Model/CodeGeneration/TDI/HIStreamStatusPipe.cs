/*
 * Mirrors the stream's connection flag into the instrument's IsDeviceConnected. The other
 * direction does nothing and returns a completed task.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStreamStatusPipe : HIPlatformInstrumentPipe<GNStreamStatus>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNStreamStatus property, HearingInstrument instrument) {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNStreamStatus property, HearingInstrument instrument) {
            instrument.IsDeviceConnected = property.IsConnected;
        }
    }
}
