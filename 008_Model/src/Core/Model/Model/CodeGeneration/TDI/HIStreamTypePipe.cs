/*
 * Turns the reported stream type into the instrument's mix-in state. Nothing is written back,
 * since ApplyValue completes at once.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStreamTypePipe : HIPlatformInstrumentPipe<GNStreamType>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNStreamType property, HearingInstrument instrument) {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNStreamType property, HearingInstrument instrument) {
            var type = property.StreamType;
            // Any stream type other than IPhone or Bluetooth keeps this NoMixIn default, so such a
            // type clears an earlier mix-in state.
            HIMixInState state = HIMixInState.NoMixIn;

            if (type == StreamType.IPhone) {
                state = HIMixInState.iPhoneMixIn;
            }
            else if (type == StreamType.Bluetooth) {
                state = HIMixInState.BTBMixIn;
            }

            instrument.MixInState = state;
        }
    }
}
