/*
 * Bridges a GNStdFeatures property and the instrument's currently selected program in both
 * directions. ApplyValue pushes the program's StandardFeaturesBLE into the property, and
 * ValueChanged stores the property's Data back into that program. Both calls need the selected
 * program to be a Program; otherwise the cast yields null and the call throws.
 */
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStandardFeaturePipe : HIPlatformInstrumentPipe<GNStdFeatures>
    {

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIStandardFeaturePipe>();

        public override string[] ModelProperties => new string[] { "CurrentFeatureValuesChanged" };

        public override async Task ApplyValue(GNStdFeatures property, HearingInstrument instrument) {
            Program program = instrument.GetSelectedProgram() as Program;
            await property.SetStdFeatures(program.StandardFeatures.StandardFeaturesBLE);
        }

        public override void ValueChanged(GNStdFeatures property, HearingInstrument instrument) {
            (instrument.GetSelectedProgram() as Program).SetStandardFeatures(property.Data);
        }
    }
}
