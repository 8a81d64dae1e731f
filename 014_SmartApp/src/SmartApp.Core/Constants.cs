using System.Collections.Generic;
using SmartApp.Core.Extensions;
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core
{
    /// <summary>
    /// The app's fixed values: environments, sound processor models and families, demo programs, melodies and
    /// visual indications, and the embedded firmware update bundle.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The back-end environments the app can run against.
        /// </summary>
        public enum Environment
        {
            Prod,
            Development,
            Staging,
            UserAcceptanceTesting,
            ProductionLogging
        }

        /// <summary>
        /// The programs of the demo sound processors, in the order of their icons.
        /// </summary>
        public static readonly IReadOnlyList<string> SUPPORTED_DEMO_PROGRAMS = new[] { "Everyday", "Noise", "Music", "Outdoor", "Lecture", "AccessorySpouseMic", "TV1", "TV2" };

        public static readonly IReadOnlyList<SoundProcessorModel> SOUND_PROCESSOR_MODELS_WITH_VISUAL_INDICATOR = new[] { SoundProcessorModel.Baha6Max, SoundProcessorModel.Demo };

        private const int MelodyDelayInMs = 1500;
        private const int VisualIndicationDelayInMs = 2000;
        private const string EmbeddedRfuZipFile = "SmartApp.Core.Resources.RfuBundle.zip";

        public static bool IsLoggingEnabledForEnvironment(Environment environment) => environment != Environment.Prod;

        public static bool InternalTestingMenuEnabled(Environment environment) =>
            environment == Environment.Development || environment == Environment.Staging || environment == Environment.UserAcceptanceTesting;

        public static bool IsCallanoAnalyticsEnabledForEnvironment(Environment environment) =>
            environment == Environment.Prod || environment == Environment.ProductionLogging;

        /// <summary>
        /// The model of a sound processor from the model its device reports ("Baha6" is the Baha 6 Max).
        /// </summary>
        public static SoundProcessorModel GetSoundProcessorModelFromDeviceModel(string deviceModel) =>
            deviceModel == "Baha6" ? SoundProcessorModel.Baha6Max : deviceModel.ToEnum<SoundProcessorModel>();

        public static SoundProcessorFamily GetSoundProcessorFamilyFromSoundProcessorModel(SoundProcessorModel model)
        {
            switch (model)
            {
                case SoundProcessorModel.Joe:
                case SoundProcessorModel.Averell:
                case SoundProcessorModel.Thor:
                    return SoundProcessorFamily.Baha5;
                case SoundProcessorModel.Baha6Max:
                    return SoundProcessorFamily.Baha6;
                case SoundProcessorModel.Demo:
                    return SoundProcessorFamily.Demo;
                default:
                    return SoundProcessorFamily.Unknown;
            }
        }

        public static int GetDelayTimeForMelody(Melody melody) => MelodyDelayInMs;

        public static int GetDelayTimeForVisualIndication(VisualIndication visualIndication) => VisualIndicationDelayInMs;

        /// <summary>
        /// The melodies of the app and of the hearing model share their numbers.
        /// </summary>
        public static Model.HearingInstrumentMelody GetHearingInstrumentMelody(Melody melody) => (Model.HearingInstrumentMelody)(int)melody;

        /// <summary>
        /// The visual indications of the app and the LED patterns of the hearing model share their numbers.
        /// </summary>
        public static Model.HearingInstrumentLed GetLedForVisualIndication(VisualIndication visualIndication) => (Model.HearingInstrumentLed)(int)visualIndication;

        /// <summary>
        /// The icon of a program by its name: demo programs have their own (from 1); any other program the first.
        /// </summary>
        public static int GetIconIndexForProgramName(string programName)
        {
            var index = new List<string>(SUPPORTED_DEMO_PROGRAMS).IndexOf(programName);
            return index < 0 ? 1 : index + 1;
        }

        public static string GetFullPathToEmbeddedRfuZipFile() => EmbeddedRfuZipFile;
    }
}
