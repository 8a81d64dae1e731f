/*
 * Drives the equalizer screen for one hearing program. It loads the program and the presets of its
 * matching factory program, lets the middle level be changed from the view, and applies a chosen
 * preset to the left, right or both sound processors. After a preset is applied, the program's
 * bass, middle, treble and noise reduction values are read back from a device. UpdateProperties
 * then re-raises change notifications so the bound controls show the new state.
 */
using System.Linq;
using Xamarin.Forms;
using MvvmCross.Commands;
using Microsoft.AppCenter.Analytics;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.ViewModel.InApp.Equalizer
{
    public class EqualizerViewModel : EqualizerViewModelBase
    {
        public EqualizerViewModel()
        {
            ScreenName = ScreenNameType.EqualizerPower;
        }

        /// <summary>
        /// Presets are looked up by the name of the non-user-defined program with the same
        /// ProgramNumber, so a user copy of a program shows the same presets as its factory
        /// original. If no such program exists, the name passed is null.
        /// </summary>
        public EqualizerViewModel(string programId)
            : this()
        {
            currentProgram = programRepository.GetById(programId);
            var originalProgram = programRepository.GetAllPrograms().FirstOrDefault(program => program.ProgramNumber == currentProgram.ProgramNumber && !program.IsUserDefined);
            Presets = presetRepository.GetPresets(originalProgram?.Name).ToArray();

            this.UpdateProperties();
        }

        #region Properties
        public int MidValue
        {
            get
            {
                return ConvertToDisplayValue(currentProgram.MiddleLevel);
            }
            set
            {
                // The view works in display units while the program stores the converted sensor
                // value. When the converted value equals the stored one nothing happens, so no
                // tracking event or device write is sent.
                var sensorValue = ConvertFromDisplayValue(value);
                if (currentProgram.MiddleLevel != sensorValue)
                {
                    currentProgram.MiddleLevel = sensorValue;
                    Tracking.SendEvent("Bass, Middle And Treble", "Middle", sensorValue.ToString());
                    ApplyBassMiddleAndTrebleLevelsToSoundProcessor();
                    RaisePropertyChanged(() => MidValue);
                    // A manual level change marks the settings as custom and clears the
                    // preset-active flag before all bindings are refreshed.
                    CustomAdjustmentMade = true;
                    PresetIsActivated = false;
                    UpdateProperties();
                }
            }
        }
        #endregion

        #region Public Methods
        public override void UpdateProperties()
        {
            RaisePropertyChanged(() => SelectedPreset);
            RaisePropertyChanged(() => PresetIsActivated);
            RaisePropertyChanged(() => NoiseReductionValue);
            RaisePropertyChanged(() => NoiseReductionText);
            RaisePropertyChanged(() => ImpulseNoiseReductionValue);
            RaisePropertyChanged(() => ImpulseNoiseReductionText);
            RaisePropertyChanged(() => EnableResetButton);
            RaisePropertyChanged(() => BassValue);
            RaisePropertyChanged(() => MidValue);
            RaisePropertyChanged(() => TrebleValue);
        }
        #endregion

        #region Apply preset to the sound processor
        protected override void ApplyPresetToSoundProcessor(int presetId)
        {
            // The preset id is recorded on the program before any device is touched.
            currentProgram.ActivePresetId = presetId;
            var preset = presetRepository.GetPreset(presetId);
            IConnectionDevice device = null;
            switch (currentProgram.Side)
            {
                case ProgramSide.Left:
                    device = connectionService.Devices[Side.Left];
                    device.ApplyPreset(preset);
                    break;
                case ProgramSide.Right:
                    device = connectionService.Devices[Side.Right];
                    device.ApplyPreset(preset);
                    break;
                case ProgramSide.Both:
                    // Both devices receive the preset, but values are read back from the last
                    // available one in the array, so Right is used when both are connected. If
                    // neither is available, device stays null and the program keeps its previous
                    // levels.
                    var availableDevices = new IConnectionDevice[] { connectionService.Devices[Side.Left], connectionService.Devices[Side.Right] };
                    foreach (var dev in availableDevices)
                    {
                        dev.ApplyPreset(preset);
                        if (dev.Available)
                        {
                            device = dev;
                        }
                    }
                    break;
            }

            if (device != null)
            {
                currentProgram.BassLevel = device.BassLevel;
                currentProgram.MiddleLevel = device.MiddleLevel;
                currentProgram.TrebleLevel = device.TrebleLevel;

                // In demo mode the noise reduction values come from the preset rather than the
                // device, while the three level values are still read from the device.
                currentProgram.BackgroundNoiseReduction =
                    settingService.DemoMode ? preset.BackgroundNoiseReduction : device.BackgroundNoiseReduction;
                currentProgram.ImpulseNoiseReduction =
                    settingService.DemoMode ? preset.ImpulseNoiseReduction : device.ImpulseNoiseReduction;
                RaisePropertyChanged(() => BassValue);
                RaisePropertyChanged(() => MidValue);
                RaisePropertyChanged(() => TrebleValue);
            }
            UpdateProperties();
        }
        #endregion
    }
}
