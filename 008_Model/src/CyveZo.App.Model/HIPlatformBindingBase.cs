/*
 * Shared base for bindings that attach a hearing instrument model to a platform and then push
 * decoded device data into it. Derived classes implement attach, detach and advertisement
 * creation, and call the protected Apply methods. Each Apply method checks its input, logs a
 * warning and skips the update when the data is malformed, and raises ongoingModelUpdate while it
 * writes. The Apply methods use hearingInstrument without a null check, so they belong after a
 * successful attach.
 */
using Common.Logging;
using System;
using System.Threading.Tasks;
using BLE;
using CyveZo.App.HI;

namespace Model
{
    public abstract class HIPlatformBindingBase : IHIPlatformBinding
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformBindingBase>();

        protected HearingInstrument hearingInstrument;
        protected IHIPlatform hiPlatform;
        protected bool skipSecurityStatusCheck;
        protected TrustedBondInformation? trustedBondInformation;
        /// <summary>
        /// True only while one of the Apply methods below is writing into the model, so the flag
        /// marks writes that come from this binding.
        /// </summary>
        protected bool ongoingModelUpdate;

        // Not used in platform layer but required when implementing HIPlatformBindMode enum on AppModel (indirectly for UI)
        protected int currentProgressStep;
        protected int totalProgressSteps;
        protected int skippedProgressSteps;

        public abstract Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrumentParam, IHIPlatform hiPlatformParam, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null);
        public abstract void DetachHearingInstrumentFromHIPlatform(bool forget);

        public IHearingInstrument HearingInstrument { get { return hearingInstrument; } }
        public IHIPlatform HIPlatform { get { return hiPlatform; } }

        public abstract BLEAdvertisementPackage CreateBLEAdvertisementPackage();

        protected void ApplyHearingInstrumentRSSI(int rssi)
        {
            logger.Trace("{0}: ApplyHearingInstrumentRSSI", hearingInstrument.Side);
            ongoingModelUpdate = true;
            hearingInstrument.SetRSSI(rssi);
            ongoingModelUpdate = false;
        }

        /// <summary>
        /// Accepts only a 16-flag vector, one flag per program slot; null or any other size is
        /// logged and dropped, leaving the previous fitted state in place.
        /// </summary>
        protected void ApplyProgramIsFitted(Common.BitVector fittedPrograms)
        {
            logger.Trace("{0}: ApplyProgramIsFitted", hearingInstrument.Side);
            ongoingModelUpdate = true;
            if (fittedPrograms != null && fittedPrograms.FlagCount == 16)
            {
                hearingInstrument.ApplyFittedPrograms(fittedPrograms, true);
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramIsFitted - Fitted programs ignored due to invalid data", hearingInstrument.Side);
            }
            ongoingModelUpdate = false;
        }

        protected void ApplyProgramIsAvailable(Common.BitVector availablePrograms)
        {
            logger.Trace("{0}: ApplyProgramIsAvailable", hearingInstrument.Side);

            ongoingModelUpdate = true;
            // A valid vector still changes nothing unless its P1 flag is set; then every program
            // from P1 to AutoPhone_BTB takes its own flag.
            if (availablePrograms != null && availablePrograms.FlagCount == 16)
            {
                if (availablePrograms[(byte)ProgramIndex.P1])
                {
                    for (ProgramIndex i = ProgramIndex.P1; i <= ProgramIndex.AutoPhone_BTB; i++)
                    {
                        (hearingInstrument.GetProgramForIndex(i) as Program).IsAvailable = availablePrograms[(byte)i];
                    }
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramIsAvailable - Available programs ignored due to invalid data", hearingInstrument.Side);
            }
            ongoingModelUpdate = false;
        }

        /// <summary>
        /// Expects exactly seven ids, indexed by preset rather than by program: each program index
        /// is converted to its preset index before the array is read.
        /// </summary>
        protected void ApplyProgramEnvironmentIds(UInt32[] environmentIds)
        {
            logger.Trace("{0}: ApplyProgramEnvironmentIds", hearingInstrument.Side);

            ongoingModelUpdate = true;
            if (environmentIds != null && environmentIds.Length == 7)
            {
                for (ProgramIndex i = ProgramIndex.P1; i <= ProgramIndex.AutoPhone_BTB; i++)
                {
                    Program program = hearingInstrument.GetProgramForIndex(i) as Program;
                    PresetIndex presetIndex = HearingGlobals.PresetIndexFromProgramIndex(i);
                    program.NativeEnvironmentId = environmentIds[(byte)presetIndex];
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramEnvironmentIds - Program environment ids ignored due to invalid data", hearingInstrument.Side);
            }
            ongoingModelUpdate = false;
        }

        /// <summary>
        /// Unlike the other Apply methods there is no length check: entry i goes to program index
        /// i, so the array length decides how many programs are touched.
        /// </summary>
        protected void ApplyProgramInputModes(byte[] inputModes)
        {
            logger.Trace("{0}: ApplyProgramInputModes", hearingInstrument.Side);

            ongoingModelUpdate = true;
            if (inputModes != null)
            {
                for (int i = 0; i < inputModes.Length; i++)
                {
                    Program program = hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                    // If assigning the converted mode throws, that program falls back to
                    // NoInputMode and the loop goes on with the remaining entries.
                    try
                    {
                        program.InputMode = (ProgramInputMode) inputModes[i];
                    }
                    catch (Exception)
                    {
                        program.InputMode = ProgramInputMode.NoInputMode;
                    }
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramInputModes - Input modes ignored due to invalid data", hearingInstrument.Side);
            }
            ongoingModelUpdate = false;
        }

        /// <summary>
        /// The StandardFeatures slot count depends on the firmware platform: platforms ordered at
        /// or after LilithFirmware get the Dooku count, earlier ones the P5P6 count.
        /// </summary>
        protected byte NbOfStandardFeatures
        {
            get
            {
                return (byte)(hearingInstrument.Info.ProductInfo.Platform >= ProductInformationPlatform.LilithFirmware ? StandardFeatures.NbOfStandardFeaturesDooku : StandardFeatures.NbOfStandardFeaturesP5P6);
            }
        }
    }
}
