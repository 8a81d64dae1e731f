/*
 * Keeps stream attenuation and device volume in step both ways. Incoming attenuation becomes the
 * volume of the program it names, and the model's volume is written back as an attenuation byte.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStreamAttenuationPipe : HIPlatformInstrumentPipe<GNStreamAttenuation>
    {
        public override string[] ModelProperties => new string[] { "DeviceVolume" };

        public override void ValueChanged(GNStreamAttenuation property, HearingInstrument instrument) {
            var attenuation = property.GetAttenuation();
            var index = property.GetProgramIndex();

            // An attenuation of 0 is stored as muted: 0 gives Volume(0, muted), while 7 gives
            // Volume(7, not muted).
            instrument.SetDeviceVolumeForProgram((ProgramIndex)index, new Volume(attenuation, attenuation == 0));
        }

        public override async Task ApplyValue(GNStreamAttenuation property, HearingInstrument instrument) {
            var volume = instrument.DeviceVolume;
            // A muted volume is sent as 0, matching the rule in ValueChanged, so mute survives the
            // round trip.
            int volumeValue = volume.Muted ? 0 : volume.CurrentVolume;

            // The write is skipped when the values already match, e.g. volume 5 against
            // attenuation 5.
            if (property.GetAttenuation() != volumeValue) {
                await property.SetAttenuation((byte)volumeValue);
            }
        }
    }
}
