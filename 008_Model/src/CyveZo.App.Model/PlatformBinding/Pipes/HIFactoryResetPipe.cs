/*
 * Binds the GNFactoryReset property to the model instrument in one direction only: ApplyValue
 * completes without touching the device, and ValueChanged copies the reported reset response into
 * the instrument's FactoryResetState.
 */
using CyveZo.App.HI.GN;
using CyveZo.XPlatform.BleIdentifier;
using System.Threading.Tasks;

namespace CyveZo.App.Model.PlatformBinding.Pipes
{
    public class HIFactoryResetPipe : global::Model.HIPlatformInstrumentPipe<GNFactoryReset>
    {
        /// <summary>
        /// No model properties are listed, so nothing on the model side maps back to this property.
        /// </summary>
        public override string[] ModelProperties => new string[0];

        public override Task ApplyValue(GNFactoryReset property, global::Model.HearingInstrument instrument)
        {
            // Has no HI side effects
            return Task.FromResult(default(object));
        }

        public override void ValueChanged(GNFactoryReset property, global::Model.HearingInstrument instrument)
        {
            var response = property.GetFactoryResetResponse();
            // A plain numeric cast: response values must match FactoryResetState values, and an
            // unmatched value becomes an unnamed enum value rather than an error.
            instrument.FactoryResetState = (global::Model.FactoryResetState)response;
        }
    }
}
