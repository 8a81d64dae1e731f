/*
 * Binds GNSealingProperty to the model instrument read-only: ApplyValue completes at once without
 * writing anything, and ValueChanged copies the sealing value into SealingStatus.
 */
using CyveZo.App.HI.GN;
using CyveZo.XPlatform.BleIdentifier;
using System.Threading.Tasks;

namespace CyveZo.App.Model.PlatformBinding.Pipes
{
    public class HISealingPipe : global::Model.HIPlatformInstrumentPipe<GNSealingProperty>
    {
        /// <summary>
        /// The empty list means no model property is pushed back to the device through this pipe.
        /// </summary>
        public override string[] ModelProperties => new string[0];

        public override Task ApplyValue(GNSealingProperty property, global::Model.HearingInstrument instrument)
        {
            // Has no HI side effects
            return Task.FromResult(default(object));
        }

        public override void ValueChanged(GNSealingProperty property, global::Model.HearingInstrument instrument)
        {
            instrument.SealingStatus = property.GetSealing();
        }
    }
}
