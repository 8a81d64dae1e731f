/*
 * Drives a bass and treble equalizer screen for a program that targets one or both sound processor
 * sides. Derived classes supply currentProgram. The slider setters convert display values to
 * levels, store them on the program, push them to the devices on the program's side and refresh
 * the bound text. Choosing a preset goes through ActivePresetId into ApplyPresetToSoundProcessor,
 * which applies it and copies the device's resulting levels back. Initialize subscribes to program
 * and connection events, and the handler leaves for the root screen when ViewModelHelper says the
 * program no longer fits.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Events;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using Xamarin.Forms;
using SmartApp.Core.Exceptions;
using SmartApp.Analytics;

namespace SmartApp.ViewModel.InApp.Equalizer
{
    public class EqualizerViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Raised by ApplyBassMiddleAndTrebleLevelsToSoundProcessor right after it sets the
        /// program's ActivePresetId to -1.
        /// </summary>
        public event EventHandler ActivePresetChanged;

        /// <summary>
        /// Background noise reduction values treated as fixed levels; GetNoiseReductionValueString
        /// puts the GUI.Udp.Fixed label in front of their text.
        /// </summary>
        private const string NOISE_REDUCTION_MILD = "Mild";
        private const string NOISE_REDUCTION_MODERATE = "Moderate";
        private const string NOISE_REDUCTION_STRONG = "Strong";
        /// <summary>
        /// Prefix for localization keys; program values are appended to it, so Mild gives the key
        /// GUI.Udp.Mild.
        /// </summary>
        protected string GUIUdp = "GUI.Udp.";
        protected string GUIUdpFixed = "GUI.Udp.Fixed";
        /// <summary>
        /// Assigned by derived classes; most properties and commands here dereference it, so it
        /// must be set before the view binds or a command runs.
        /// </summary>
        protected Program currentProgram;
        protected readonly IConnectionService connectionService;
        protected readonly IProgramRepository programRepository;
        protected readonly IPresetRepository presetRepository;
        protected readonly ISettingsService settingService;
        private ICommand goToNextViewCommand;
        private ICommand backButton;
        private ICommand resetCommand;
        private ICommand showToolTipCommand;
        private ICommand closeTooltipCommand;
        private bool toolTipVisible;
        private bool showToolTip;
        /// <summary>
        /// Slider range in display units; 0 to 120 corresponds to levels -6 to 6 through
        /// ConvertToDisplayValue.
        /// </summary>
        private const int MINIMUM_DISPLAY_VALUE = 0;
        private const int MAXIMUM_DISPLAY_VALUE = 120;

        protected EqualizerViewModelBase()
        {
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            presetRepository = Mvx.IoCProvider.Resolve<IPresetRepository>();
            programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            settingService = Mvx.IoCProvider.Resolve<ISettingsService>();
            // Runs before any derived constructor body, so an override of UpdateProperties also
            // runs at that point.
            UpdateProperties();
        }

        public override Task Initialize()
        {
            // Removing before adding keeps exactly one subscription per event, even if Initialize
            // runs more than once.
            connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.ActiveProgramChanged += HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;
            connectionService.SoundProcessorStateChanged += HandleActiveProgramOrConnectionStateChanged;
            return base.Initialize();
        }

        /// <summary>
        /// Only user-defined programs can be deleted.
        /// </summary>
        public bool EnableProgramDelete => currentProgram.IsUserDefined;

        public int IconItemsCount
        {
            get 
            {
                // No presets gives 1; otherwise one less than the count, so five presets give 4.
                if (Presets.Length <= 0) { return 1; }
                else { return Presets.Length - 1; }
            }
        }

        public IPreset[] Presets { get; set; }

        public string MidText => TextSource.GetText("GUI.Udp.Middle");

        public string NoiseReductionText => TextSource.GetText("GUI.Udp.NoiseReduction") + ": ";

        public string ImpulseNoiseReductionText => TextSource.GetText("GUI.Udp.ImpulseNoiseReduction") + ": ";

        public string ImpulseNoiseReductionValue
        {
            get
            {
                // An empty value gives empty text; otherwise the value is looked up under
                // GUI.Udp., and a null text becomes an empty string.
                if (!string.IsNullOrEmpty(currentProgram.ImpulseNoiseReduction))
                {
                    return TextSource.GetText(GUIUdp + currentProgram.ImpulseNoiseReduction) ?? "";
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public string NoiseReductionValue => GetNoiseReductionValueString(currentProgram.BackgroundNoiseReduction);

        public ICommand ResetCommand => resetCommand ??
                                        (resetCommand = new Command(() =>
                                        {
                                            // Going through the slider setters sends level 0
                                            // (display 60) to the devices only where a level
                                            // differs, and those setters set CustomAdjustmentMade
                                            // to true; the two flag assignments that follow undo
                                            // that.
                                            TrebleValue = ConvertToDisplayValue(0);
                                            BassValue = ConvertToDisplayValue(0);
                                            PresetIsActivated = false;
                                            CustomAdjustmentMade = false;
                                            // After the program's own reset, its levels are read
                                            // back and sent along with its reset noise reduction
                                            // features, so the devices end with the program's
                                            // reset values.
                                            currentProgram.ResetBassMiddleTrebleLevels();
                                            currentProgram.ResetProgramFeaturesToInitialValues();
                                            int bassLevel = currentProgram.BassLevel;
                                            int middleLevel = currentProgram.MiddleLevel;
                                            int trebleLevel = currentProgram.TrebleLevel;

                                            // A program on a single side updates that side; any
                                            // other side value updates both. Each side whose
                                            // device is unavailable is skipped with a logged
                                            // warning.
                                            switch (currentProgram.Side)
                                            {
                                                case ProgramSide.Left:
                                                    ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide(Side.Left, bassLevel, middleLevel,
                                                        trebleLevel);
                                                    break;
                                                case ProgramSide.Right:
                                                    ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide(Side.Right, bassLevel, middleLevel,
                                                        trebleLevel);
                                                    break;
                                                default:
                                                    ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide(Side.Left, bassLevel, middleLevel,
                                                        trebleLevel);
                                                    ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide(Side.Right, bassLevel, middleLevel,
                                                        trebleLevel);
                                                    break;
                                            }

                                            UpdateProperties();
                                        }));

        public ICommand GoToNextViewCommand => goToNextViewCommand ??
                                               (goToNextViewCommand = new Command(async () =>
                                               {
                                                   // Only the active-program subscription is removed
                                                   // before navigating; sound processor state changes
                                                   // still reach the handler.
                                                   connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
                                                   // The next view receives the program id in its
                                                   // payload under ProgramId.
                                                   await NavigateTo(NavigationRoute.ProgramPlusIconSelectionView.SetValueInPayload("ProgramId", currentProgram.Id));
                                               }));

        public ICommand CloseTooltipViewCommand => closeTooltipCommand ?? (closeTooltipCommand = new Command(HideAllToolTips));

        public ICommand ShowToolTipCommand => showToolTipCommand ?? (showToolTipCommand = new Command(() =>
        {
            // Toggles visibility; each branch sets TooltipVisible, which raises its own change
            // notification.
            if (toolTipVisible)
            {
                HideAllToolTips();
            }
            else
            {
                ShowAllToolTips();
            }
        })); 
        
        public bool ShowToolTip
        {
            get => showToolTip;
            set
            {
                showToolTip = value;
                RaisePropertyChanged(nameof(ShowToolTip));
            }
        }
        public string NextButtonText => TextSource.GetText("GUI.Generic.Continue");

        public int BassValue
        {
            get => ConvertToDisplayValue(currentProgram.BassLevel);
            set
            {
                // The display value is clamped and converted first, so a slider at 75 stores level
                // 1. Nothing is sent or tracked when the level is unchanged.
                var newValue = ConvertFromDisplayValue(value);
                if (currentProgram.BassLevel != newValue)
                {
                    currentProgram.BassLevel = newValue;

                    // Tracking receives the level in device units (-6 to 6), not the display
                    // value.
                    Tracking.SendEvent("Bass, Middle And Treble", "Bass", newValue.ToString());

                    ApplyBassMiddleAndTrebleLevelsToSoundProcessor();
                    base.RaisePropertyChanged(() => BassValue);

                    // Any manual change marks the program as custom and clears the preset flag;
                    // SelectedPreset and EnableResetButton read both.
                    CustomAdjustmentMade = true;
                    PresetIsActivated = false;

                    UpdateProperties();
                }
            }
        }

        public int TrebleValue
        {
            get => ConvertToDisplayValue(currentProgram.TrebleLevel);
            set
            {
                // Same flow as BassValue, applied to the treble level.
                var newValue = ConvertFromDisplayValue(value);
                if (currentProgram.TrebleLevel != newValue)
                {
                    currentProgram.TrebleLevel = newValue;

                    Tracking.SendEvent("Bass, Middle And Treble", "Treble", newValue.ToString());

                    ApplyBassMiddleAndTrebleLevelsToSoundProcessor();
                    base.RaisePropertyChanged(() => TrebleValue);

                    CustomAdjustmentMade = true;
                    PresetIsActivated = false;

                    UpdateProperties();
                }
            }
        }

        /// <summary>
        /// Raises change notifications for the preset label, the preset flag and the reset button
        /// only; overrides can add more.
        /// </summary>
        public virtual void UpdateProperties()
        {
            RaisePropertyChanged(() => SelectedPreset);
            RaisePropertyChanged(() => PresetIsActivated);
            RaisePropertyChanged(() => EnableResetButton);
        }

        public int ActivePresetId
        {
            get => currentProgram.ActivePresetId;

            set
            {
                // The id is not stored here; ApplyPresetToSoundProcessor stores it on the program,
                // applies the preset and syncs the levels.
                ApplyPresetToSoundProcessor(value);
            }
        }

        private bool presetIsActivated;

        public bool PresetIsActivated
        {
            get => presetIsActivated;
            // Setting it raises no change notification; the setters and commands here follow it
            // with UpdateProperties, which does.
            set
            {
                presetIsActivated = value;
            }
        }
        /// <summary>
        /// Stored on the program as UserChangedPreset, so unlike PresetIsActivated it stays with
        /// the program object.
        /// </summary>
        public bool CustomAdjustmentMade
        {
            get => currentProgram.UserChangedPreset;
            set => currentProgram.UserChangedPreset = value;
        }

        public bool EnableResetButton => PresetIsActivated || CustomAdjustmentMade;

        public string BassText => TextSource.GetText("GUI.Udp.Bass");
        public string TrebleText => TextSource.GetText("GUI.Udp.Treble");
        public string SelectedPreset
        {
            get
            {
                // An activated preset takes priority over custom adjustments; the preset name is
                // appended to GUI.Udp.Preset. to build its localized key.
                if (PresetIsActivated) { return TextSource.GetText("GUI.Udp.Preset") + ": " + TextSource.GetText("GUI.Udp.Preset." + GetActivePreset.Name); }
                else if (CustomAdjustmentMade) { return TextSource.GetText("GUI.Udp.CustomAdjustments"); }
                return TextSource.GetText("GUI.Udp.NoAdjustments");
            }
        }

        public string ProgramName => currentProgram.Name;

        public string CurrentProgramIcon => IconHelper.GetHeaderIconPath(currentProgram.Name);
        public string BasedOnProgram => TextSource.GetText("GUI.Udp.BasedOnProgram") + ": ";
        public string EqualizerChartToolTip => TextSource.GetText("ContextualSupport.BMT.01");
        public string IconToolTip => TextSource.GetText("ContextualSupport.BMT.02");
        public string NextButtonToolTip => TextSource.GetText("ContextualSupport.BMT.04");
        public string CaregiverToolTip => TextSource.GetText("ContextualSupport.BMT.05");
        public string CreateFavouriteText
        {
            get
            {
                // Built-in programs offer Create and user-defined ones Save.
                if (!currentProgram.IsUserDefined)
                {
                    return TextSource.GetText("GUI.Udp.Create");
                }
                else
                {
                    return TextSource.GetText("GUI.Generic.Save");
                }
            }
        }
        public string DeleteFavouriteText => TextSource.GetText("GUI.Udp.Delete.Title");

        public bool TooltipVisible
        {
            get => toolTipVisible;
            set
            {
                toolTipVisible = value;
                RaisePropertyChanged(nameof(TooltipVisible));
            }
        }

        /// <summary>
        /// Returns the preset's icon path, the inverted variant derived from that path, and the
        /// preset id.
        /// </summary>
        public (string, string, int) GetIconItem(IPreset item)
        {
            var normalIcon = IconHelper.GetIconPath(item.Name);
            return (normalIcon, IconHelper.GetInvertedIconPath(normalIcon), item.Id);
        }

        public void ShowAllToolTips()
        {
            TooltipVisible = true;
        }

        public void HideAllToolTips()
        {
            TooltipVisible = false;
        }

        protected void ApplyBassMiddleAndTrebleLevelsToSoundProcessor()
        {
            var bassLevel = currentProgram.BassLevel;
            var middleLevel = currentProgram.MiddleLevel;
            var trebleLevel = currentProgram.TrebleLevel;
            // Sends all three current levels to the program's side, or to both sides for any other
            // side value, with no availability check.
            switch (currentProgram.Side)
            {
                case ProgramSide.Left:
                    connectionService.Devices[Side.Left].SetProgramBassMiddleAndTrebleLevel(bassLevel, middleLevel, trebleLevel, true);
                    break;
                case ProgramSide.Right:
                    connectionService.Devices[Side.Right].SetProgramBassMiddleAndTrebleLevel(bassLevel, middleLevel, trebleLevel, true);
                    break;
                default:
                    connectionService.Devices[Side.Left].SetProgramBassMiddleAndTrebleLevel(bassLevel, middleLevel, trebleLevel, true);
                    connectionService.Devices[Side.Right].SetProgramBassMiddleAndTrebleLevel(bassLevel, middleLevel, trebleLevel, true);
                    break;
            }

            // After a manual level change no preset is active, so the id becomes -1 before
            // listeners are notified.
            currentProgram.ActivePresetId = -1;
            ActivePresetChanged?.Invoke(this, EventArgs.Empty);

            // Only user-defined programs are persisted to the repository, and only they send the
            // Saved tracking event.
            if (currentProgram.IsUserDefined)
            {
                programRepository.Update(currentProgram);
                Tracking.SendEvent("Bass, Middle And Treble", "Saved");
            }
        }

        protected virtual void ApplyPresetToSoundProcessor(int presetId)
        {
            // The id is stored on the program before the preset is fetched and applied.
            currentProgram.ActivePresetId = presetId;

            var preset = presetRepository.GetPreset(presetId);

            IConnectionDevice connectedDevice = null;

            switch (currentProgram.Side)
            {
                case ProgramSide.Left:
                    {
                        connectedDevice = connectionService.Devices[Side.Left];
                        connectedDevice.ApplyPreset(preset);
                        break;
                    }
                case ProgramSide.Right:
                    {
                        connectedDevice = connectionService.Devices[Side.Right];
                        connectedDevice.ApplyPreset(preset);
                        break;
                    }
                default:
                    {
                        // For any other side value the preset goes to both devices whether or not
                        // they are available. connectedDevice ends as the last available one in
                        // Left, Right order, so Right wins when both are up.
                        IConnectionDevice[] devices = { connectionService.Devices[Side.Left], connectionService.Devices[Side.Right] };

                        foreach (var device in devices)
                        {
                            device.ApplyPreset(preset);
                            if (device.Available)
                                connectedDevice = device;
                        }
                        break;
                    }
            }

            // If the targeted device is not available, the program keeps its previous bass and
            // treble; otherwise it takes the levels the device reports after the preset is
            // applied.
            if (connectedDevice != null)
            {
                currentProgram.BassLevel = connectedDevice.BassLevel;
                currentProgram.TrebleLevel = connectedDevice.TrebleLevel;

                RaisePropertyChanged(() => BassValue);
                RaisePropertyChanged(() => TrebleValue);
            }

            UpdateProperties();
        }
        /// <summary>
        /// Handles active program and sound processor state events, which may arrive off the main
        /// thread. Both subscriptions are dropped before navigating, so a later event cannot start
        /// a second GoToRoot.
        /// </summary>
        protected async void HandleActiveProgramOrConnectionStateChanged(object sender, EventArgs e)
        {
            if (ViewModelHelper.ShouldGoToRootOnProgramChangeOrDisconnect(currentProgram))
            {
                connectionService.ActiveProgramChanged -= HandleActiveProgramOrConnectionStateChanged;
                connectionService.SoundProcessorStateChanged -= HandleActiveProgramOrConnectionStateChanged;

                // Navigation always runs on the main thread: directly if already there, otherwise
                // through the dispatcher.
                if (AsyncDispatcher.IsOnMainThread)
                {
                    await GoToRoot();
                }
                else
                {
                    await AsyncDispatcher.ExecuteOnMainThreadAsync(async () =>
                    {
                        await GoToRoot();
                    }
                    );

                }
            }
        }

        /// <summary>
        /// Level to slider value: -6 gives 0, 0 gives 60, 6 gives 120.
        /// </summary>
        protected int ConvertToDisplayValue(int value) => (value + 6) * 10;

        protected int ConvertFromDisplayValue(int displayValue)
        {
            // Clamps to 0..120 first, then integer division drops the remainder: 130 becomes 120
            // and gives 6, 75 gives 1, -5 becomes 0 and gives -6.
            displayValue = Math.Max(MINIMUM_DISPLAY_VALUE, Math.Min(MAXIMUM_DISPLAY_VALUE, displayValue));
            return (displayValue / 10) - 6;
        }

        /// <summary>
        /// Finds the preset in Presets whose id equals the program's active preset id; Array.Find
        /// yields null when none matches, and the cast expects a Preset instance.
        /// </summary>
        protected Preset GetActivePreset => (Preset)Array.Find(Presets, item => item.Id == ActivePresetId);

        /// <summary>
        /// Empty input gives empty text. The three fixed levels get the fixed label, a space and
        /// their own text; Strong gives the text for GUI.Udp.Strong after the label. Other values
        /// get only their own text, with null becoming an empty string. Keys are built from the
        /// current program's value, which NoiseReductionValue also passes in.
        /// </summary>
        protected string GetNoiseReductionValueString(string backgroundNoiseReduction)
        {
            if (string.IsNullOrEmpty(backgroundNoiseReduction))
            {
                return string.Empty;
            }
            else
            {
                if (backgroundNoiseReduction == NOISE_REDUCTION_MILD || backgroundNoiseReduction == NOISE_REDUCTION_MODERATE || backgroundNoiseReduction == NOISE_REDUCTION_STRONG)
                {
                    return TextSource.GetText(GUIUdpFixed) + " " + TextSource.GetText(GUIUdp + currentProgram.BackgroundNoiseReduction);
                }
                else
                {
                    return TextSource.GetText(GUIUdp + currentProgram.BackgroundNoiseReduction) ?? "";
                }
            }
        }

        private void ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide(Side side, int bassLevel, int middleLevel, int trebleLevel)
        {
            // Writes the levels and both noise reduction settings only when that side's device is
            // available; otherwise it logs a warning that names ResetCommand and the side, and
            // nothing is sent.
            if(connectionService.Devices[side].Available)
            {
                connectionService.Devices[side].SetProgramBassMiddleAndTrebleLevel(bassLevel, middleLevel, trebleLevel, true);
                connectionService.Devices[side].BackgroundNoiseReduction = currentProgram.BackgroundNoiseReduction;
                connectionService.Devices[side].ImpulseNoiseReduction = currentProgram.ImpulseNoiseReduction;
            }
            else
            {
                string methodName = $"{nameof(EqualizerViewModelBase)}.{nameof(ResetCommand)}";
                string warning = $"{methodName}: {nameof(Side)}={side} not available.";

                warning += $" Therefore {nameof(ApplyBassMiddleTrebleAndFeatureSettingsToSoundProcessorOnSide)} was not applied.";

                Serilog.Log.Logger.Warning(warning);
            }
        }
    }
}
