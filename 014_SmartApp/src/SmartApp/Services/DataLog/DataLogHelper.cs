using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.HI.GN;
using Model;
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Services.DataLog
{
    /// <summary>
    /// The data logging of a sound processor: read from its data log area, or made up for a demo sound processor.
    /// </summary>
    public static class DataLogHelper
    {
        private const int NumberOfPresets = 7;

        public static SoundProcessorDataLogging CreateDemoSoundProcessorDataLoggingInformation()
        {
            var useTimePerPreset = new double[] { 36000, 7200, 3600, 1800, 0, 0, 0 };
            return new SoundProcessorDataLogging(useTimePerPreset.Sum(), useTimePerPreset, new int[24], 12, 40, new double[0],
                new double[NumberOfPresets, 0], new double[0], new double[NumberOfPresets], new double[0], 0, true, true);
        }

        /// <summary>
        /// The use time the instrument logged, in total and per preset where its platform keeps it (else none per preset:
        /// the readers take a preset's time by its index).
        /// </summary>
        public static async Task<SoundProcessorDataLogging> ReadSoundProcessorDataLoggingInformation(IConnectionDevice connectionDevice, IHearingInstrument hearingInstrument, IHIPlatformBinding hiPlatformBinding)
        {
            var dataLog = await hiPlatformBinding.HIPlatform.Get<GNReadDatalogAreaResult>();
            await dataLog.Read();
            var useTimePerPreset = dataLog.IsUseTimePerPresetSupported
                ? Enumerable.Range(0, NumberOfPresets).Select(i => (double)dataLog.GetUseTimePerPreset((byte)i)).ToArray()
                : new double[NumberOfPresets];
            return new SoundProcessorDataLogging(dataLog.GetTotalUseTime(), useTimePerPreset, new int[24], 0, 0, new double[0],
                new double[NumberOfPresets, 0], new double[0], new double[NumberOfPresets], new double[0], 0, true, false);
        }
    }
}
