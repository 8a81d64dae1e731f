/*
 * Copies the instrument's reported state flags onto the HearingInstrument model: charging, in
 * charger, battery maintenance and streaming audio. Nothing flows back, since ApplyValue completes
 * at once and no model properties are listed.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace Model
{
    public class HIStatePipe : HIPlatformInstrumentPipe<GNHiState>
    {
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNHiState property, HearingInstrument instrument) {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNHiState property, HearingInstrument instrument) {
            // The boolean maps to only two charge states: Charging when true, NotCharging
            // otherwise.
            instrument.BatteryChargingState = property.IsCharging
                ? HIBatteryChargingState.Charging
                : HIBatteryChargingState.NotCharging;
            instrument.IsInCharger = property.InCharger;
            instrument.IsBatteryInMaintenance = property.InMaintenance;
            instrument.IsStreamingAudio = property.StreamingAudio;
        }
    }
}
