using System.Linq;

namespace SmartApp.Core.Services.DataLog
{
    /// <summary>
    /// Instances hold the data logging from the sound processor.
    /// </summary>
    /// <remarks>
    /// This class is serialized by external applications.
    /// Note that the renaming of methodnames is forbidden.
    /// </remarks>
    public class SoundProcessorDataLogging
    {
        public SoundProcessorDataLogging() { }

        public SoundProcessorDataLogging(
            double totalUseTime,
            double[] useTimePerPreset,
            int[] histogramOnTime,
            int numberOfDeviceBoots,
            int numberOfPresetSwitches,
            double[] histogramOnInputPowerPreset1,
            double[,] histogramOnClassifiedEnvironmentPerPreset,
            double[] histogramOnMeanVolumeControlLevelPreset1,
            double[] meanVolumeControlLevelPerPreset, 
            double[] meanVolumeControlLevelPerEnvironmentPreset1, 
            double useTimeInPhoneStreaming,
            bool isValid,
            bool isDemo)
        {
            this.TotalUseTime = useTimePerPreset.Sum();
            this.UseTimePerPreset = useTimePerPreset;
            this.HistogramOnTime = histogramOnTime;
            this.NumberOfDeviceBoots = numberOfDeviceBoots;
            this.NumberOfPresetSwitches = numberOfPresetSwitches;
            this.HistogramOnInputPowerPreset1 = histogramOnInputPowerPreset1;
            this.HistogramOnClassifiedEnvironmentPerPreset = histogramOnClassifiedEnvironmentPerPreset;
            this.HistogramOnMeanVolumeControlLevelPreset1 = histogramOnMeanVolumeControlLevelPreset1;
            this.MeanVolumeControlLevelPerPreset = meanVolumeControlLevelPerPreset;
            this.MeanVolumeControlLevelPerEnvironmentPreset1 = meanVolumeControlLevelPerEnvironmentPreset1;
            this.UseTimeInPhoneStreaming = useTimeInPhoneStreaming;
            this.IsValid = isValid;
            this.IsDemo = isDemo;
        }

        /// <summary>
        /// Cumulative usage time in seconds.
        /// </summary>
        public double TotalUseTime { get; set; }

        /// <summary>
        /// Usage time in seconds per preset.
        /// </summary>
        public double[] UseTimePerPreset { get; set; }

        /// <summary>
        /// Histogram containing usage time by time of day.
        /// </summary>
        public int[] HistogramOnTime { get; set; }

        /// <summary>
        /// Number of device boots
        /// </summary>
        public int NumberOfDeviceBoots { get; set; }

        /// <summary>
        /// Number of switches between different presets.
        /// </summary>
        public int NumberOfPresetSwitches { get; set; }

        /// <summary>
        /// Histogram with number of channels on input level of preset 1.
        /// </summary>
        public double[] HistogramOnInputPowerPreset1 { get; set; }

        /// <summary>
        /// Histogram on environment for all presets.
        /// </summary>
        public double[,] HistogramOnClassifiedEnvironmentPerPreset { get; set; }

        /// <summary>
        /// Histogram with number of channels on mean volume control level.
        /// </summary>
        public double[] HistogramOnMeanVolumeControlLevelPreset1 { get; set; }

        /// <summary>
        /// Mean volume control level per preset.
        /// </summary>
        public double[] MeanVolumeControlLevelPerPreset { get; set; }

        /// <summary>
        /// Mean volume control level per Environmet for preset 1
        /// </summary>
        public double[] MeanVolumeControlLevelPerEnvironmentPreset1 { get; set; }

        /// <summary>
        /// Duration of usage in phone streaming mode in seconds.
        /// </summary>
        public double UseTimeInPhoneStreaming { get; set; }

        public bool IsValid { get; set; }
        public bool IsDemo { get; set; }
    }
}
