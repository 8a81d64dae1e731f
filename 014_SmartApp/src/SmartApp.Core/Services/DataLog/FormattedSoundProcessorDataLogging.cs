/*
 * Holds one set of logged sound processor figures as read-only values. The constructor stores each
 * argument in the property of matching name, and the static Create forwards its arguments to it
 * unchanged. Several properties carry an Analytics attribute that names the property itself, and
 * the two-dimensional environment histogram has a JsonProperty attribute giving its own name as
 * JSON key. Arrays and the classifier sequence are kept by reference, so later changes the caller
 * makes to them show through.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SmartApp.Core.Attributes;

namespace SmartApp.Core.Services.DataLog
{
    /// <summary>
    /// A decimated version of SoundProcessorDataLogging for analytics purposes
    /// </summary>
    public class FormattedSoundProcessorDataLogging
    {
        /// <summary>
        /// Arguments are positional and many share the type double[], so swapping two of them still
        /// compiles but puts values under the wrong property. Create passes them in the same order
        /// and must be kept in step with this list.
        /// </summary>
        public FormattedSoundProcessorDataLogging(
            double[] histogramOnMeanVolumeControlLevelPreset,
            double[] meanVolumeControlLevelPerPreset,
            double[] meanVolumeControlLevelPerEnvironmentPreset1,
            double[,] histogramOnClassifiedEnvironmentPerPreset,
            double[] useTimePerPreset,
            int[] histogramOnTime,
            double totalUseTime,
            IEnumerable<IClassifierLoggingDataBase> loggedClassifiers,
            double loggedUsagePerDayInHours,
            int numberOfDeviceBoots,
            int numberOfPresetSwitches,
            double[] histogramOnInputPowerPreset1,
            double useTimeInPhoneStreaming)
        {
            this.HistogramOnMeanVolumeControlLevelPreset = histogramOnMeanVolumeControlLevelPreset;
            this.MeanVolumeControlLevelPerPreset = meanVolumeControlLevelPerPreset;
            this.MeanVolumeControlLevelPerEnvironmentPreset1 = meanVolumeControlLevelPerEnvironmentPreset1;
            this.HistogramOnClassifiedEnvironmentPerPreset = histogramOnClassifiedEnvironmentPerPreset;
            this.UseTimePerPreset = useTimePerPreset;
            this.HistogramOnTime = histogramOnTime;
            // Stored as given. SoundProcessorDataLogging instead derives its total from the sum of
            // useTimePerPreset, so for example {100, 50} gives 150 there.
            this.TotalUseTime = totalUseTime;
            this.LoggedUsagePerDayInHours = loggedUsagePerDayInHours;
            this.NumberOfDeviceBoots = numberOfDeviceBoots;
            this.NumberOfPresetSwitches = numberOfPresetSwitches;
            this.HistogramOnInputPowerPreset1 = histogramOnInputPowerPreset1;
            this.LoggedClassifiers = loggedClassifiers;
            this.UseTimeInPhoneStreaming = useTimeInPhoneStreaming;
        }
        /// <summary>
        /// This histogram, UseTimePerPreset, TotalUseTime, LoggedUsagePerDayInHours and
        /// LoggedClassifiers carry no Analytics attribute, unlike most of the other properties.
        /// </summary>
        public double[] HistogramOnMeanVolumeControlLevelPreset { get; }

        [Analytics(nameof(MeanVolumeControlLevelPerPreset))]
        public double[] MeanVolumeControlLevelPerPreset { get; }

        [Analytics(nameof(MeanVolumeControlLevelPerEnvironmentPreset1))]
        public double[] MeanVolumeControlLevelPerEnvironmentPreset1 { get; }

        /// <summary>
        /// The JSON name comes from nameof, so renaming the property in code also changes the
        /// serialized key.
        /// </summary>
        [JsonProperty(nameof(HistogramOnClassifiedEnvironmentPerPreset))]
        public double[,] HistogramOnClassifiedEnvironmentPerPreset { get; }

        public double[] UseTimePerPreset { get; }

        [Analytics(nameof(HistogramOnTime))]
        public int[] HistogramOnTime { get; }

        public double TotalUseTime { get; }

        public double LoggedUsagePerDayInHours { get; }

        [Analytics(nameof(NumberOfDeviceBoots))]
        public int NumberOfDeviceBoots { get; }

        [Analytics(nameof(NumberOfPresetSwitches))]
        public int NumberOfPresetSwitches { get; }

        [Analytics(nameof(HistogramOnInputPowerPreset1))]
        public double[] HistogramOnInputPowerPreset1 { get; }

        [Analytics(nameof(UseTimeInPhoneStreaming))]
        public double UseTimeInPhoneStreaming { get; }

        /// <summary>
        /// Kept as passed. If a deferred LINQ query is supplied, every enumeration runs it again.
        /// </summary>
        public IEnumerable<IClassifierLoggingDataBase> LoggedClassifiers { get; }

        /// <summary>
        /// Returns a new instance with exactly the constructor's behaviour and adds no checks or
        /// defaults.
        /// </summary>
        public static FormattedSoundProcessorDataLogging Create(
            double[] histogramOnMeanVolumeControlLevelPreset,
            double[] meanVolumeControlLevelPerPreset,
            double[] meanVolumeControlLevelPerEnvironmentPreset1,
            double[,] histogramOnClassifiedEnvironmentPerPreset,
            double[] useTimePerPreset,
            int[] histogramOnTime,
            double totalUseTime,
            IEnumerable<IClassifierLoggingDataBase> loggedClassifiers,
            double loggedUsagePerDayInHours,
            int numberOfDeviceBoots,
            int numberOfPresetSwitches,
            double[] histogramOnInputPowerPreset1,
            double useTimeInPhoneStreaming)
        {
            return new FormattedSoundProcessorDataLogging(
                histogramOnMeanVolumeControlLevelPreset,
                meanVolumeControlLevelPerPreset,
                meanVolumeControlLevelPerEnvironmentPreset1,
                histogramOnClassifiedEnvironmentPerPreset,
                useTimePerPreset,
                histogramOnTime,
                totalUseTime,
                loggedClassifiers,
                loggedUsagePerDayInHours,
                numberOfDeviceBoots,
                numberOfPresetSwitches,
                histogramOnInputPowerPreset1,
                useTimeInPhoneStreaming);
        }
    }
}
