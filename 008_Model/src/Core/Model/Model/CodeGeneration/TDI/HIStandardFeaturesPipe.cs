/*
 * Spreads a property that holds the standard features of every program across the instrument's
 * programs. Only the instrument-to-model direction does work: ApplyValue returns an already
 * completed task, and no model properties are listed.
 */
using System.Threading.Tasks;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStandardFeaturesPipe : HIPlatformInstrumentPipe<GNAllStdFeatures>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNAllStdFeatures property, HearingInstrument instrument) {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNAllStdFeatures property, HearingInstrument instrument) {
            StandardFeaturesBLE[] allFeatures = property.GetAllStdFeatures();
            int index = 0;

            // Element i goes to AllPrograms[i], each wrapped in a new StandardFeatures. Programs
            // beyond the array's length keep their features. An array longer than AllPrograms
            // fails once the index runs past the last program.
            foreach (var feature in allFeatures) {
                (instrument.AllPrograms[index++] as Program).SetStandardFeatures(new StandardFeatures(feature));
            }
        }
    }
}
