/*
 * Wraps one hearing instrument for one ear side behind IConnectionDevice, turning its raw state
 * into app values and app actions into device writes. Getters read live values only while the
 * instrument is Ready. If a read throws, they call Disconnect and fall back to values cached at
 * connect time or to fixed defaults. SetHearingInstrument binds an instrument and subscribes to
 * its events, whose changes are turned into events and MvvmCross messenger messages. ChangeProgram
 * either writes the device's selected slot or only applies stored gains and noise features, with a
 * flag separating app-initiated from device-initiated slot changes.
 */
using SmartApp.Core.Enumerations;
using SmartApp.Core.Events;
using SmartApp.Core.Extensions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Messages;
using SmartApp.Core.Services.DataLog;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using Microsoft.AppCenter.Crashes;
using Model;
using BLE;
using CyveZo.App.HI;
using CyveZo.App.HI.DevInfo;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using Program = SmartApp.Core.Services.Programs.Program;
using DeviceType = SmartApp.Core.Enumerations.DeviceType;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SmartApp.Core.Services.Connection
{
	public class ConnectionDevice : IConnectionDevice
	{
		/// <summary>
		/// Scale between the app's integer gain steps and the instrument's signed gain byte:
		/// TranslateToGainLevel multiplies by it and TranslateFromGainLevel divides, so step 2
		/// becomes 8 and 8 reads back as 2.
		/// </summary>
		private const int GAIN_RESOLUTION_COEFFICIENT = 4;
		private const string CONNECTION_DEVICE_LOGGING_CATEGORY = "Info - ConnectionDevice";
		/// <summary>
		/// These three lock objects are static, so every ConnectionDevice instance shares them, and
		/// left and right devices serialise their program-change and volume writes against each
		/// other.
		/// </summary>
		private static readonly object programChangedLock = new object();
		private static readonly object volumeLevelSetLock = new object();
		private static readonly object streamingLevelSetLock = new object();

		private readonly IConnectionManager connectionManager;
		private readonly IMvxMessenger messenger;
		private readonly IExceptionTrackingService exceptionTrackingService;
		/// <summary>
		/// Reported as Side until an instrument is bound; afterwards Side comes from the instrument
		/// itself.
		/// </summary>
		private readonly Side preferredSide;
		/// <summary>
		/// Serialises ReadDataLog so overlapping callers do not read the data log from the
		/// instrument at the same time.
		/// </summary>
		private readonly AsyncLock readDatalogAsyncLock = new AsyncLock();
		private string programId;
		/// <summary>
		/// Last values read from the instrument; the getters refresh them while Available and
		/// return them unchanged once the connection drops.
		/// </summary>
		private int volumeLevel;
		private bool volumeMute;
		private int streamingLevel;
		private bool streamingMute;
		private IHearingInstrument hearingInstrument;
		/// <summary>
		/// Set by ChangeProgram just before it writes SelectedProgramIndex, so the resulting change
		/// notification is ignored by HandleProgramChangeCompletedOutsideApplication; cleared at
		/// the end of HandleProgramChangeCompletedWithinApplication.
		/// </summary>
		private bool programChangePerformedWithinApplication;
		private bool hearingInstrumentIsDemo;
		private bool controlSyncEnabled;
		/// <summary>
		/// Levels saved on the app's scale, not the instrument's, when a mute begins, so the unmute
		/// branch can convert them back and restore them.
		/// </summary>
		private int micLevelValueBeforeMute;
		private int streamLevelValueBeforeMute;
		/// <summary>
		/// Last instrument state seen; lets the state handler ignore PropertyChanged notifications
		/// that do not actually change State.
		/// </summary>
		private HearingInstrumentState hearingInstrumentStateCached;
		/// <summary>
		/// Last known selected slot, kept so HandleConnectionLost can tell whether live listen was
		/// active after the instrument stops answering; refreshed on connect and on live-listen
		/// transitions only.
		/// </summary>
		private ProgramIndex currentlySelectedProgramIndex = ProgramIndex.Program5;
		private readonly IProgramRepository programRepository;
		private Dictionary<int, float> upTimePerProgramInDemo;

		public event EventHandler Connecting;
		public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
		public event EventHandler<EventArgs> LiveListenModeStarted;
		public event EventHandler<EventArgs> LiveListenModeEnded;
		public event EventHandler ActiveProgramChanging;
		public event EventHandler<ProgramChangedEventArgs> ActiveProgramChanged;
		public event EventHandler MixInModeChanged;

		/// <summary>
		/// Services are resolved from the MvvmCross IoC container, so they must be registered
		/// before a device is created. The cached fields start at placeholders that the getters
		/// return until the first successful connect fills them through CacheValuesOnConnect.
		/// </summary>
		public ConnectionDevice(Side preferredSide, IConnectionManager connectionManager)
		{
			this.preferredSide = preferredSide;
			this.connectionManager = connectionManager;
			messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
			exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
			programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
			ImplantId = "NA";
			productModelCachedValue = ProductModel.Unknown;
			deviceTypeCachedValue = DeviceType.Unknown;
			modelCachedValue = string.Empty;
			lastFittedIdCachedValue = string.Empty;
			serialNumberCachedValue = string.Empty;
			firmwareRevisionCachedValue = string.Empty;
			firmwareVersionCachedValue = string.Empty;
			HardwareRevision = "NA";
		}

		/// <summary>
		/// Any instrument side other than Left maps to Right.
		/// </summary>
		public Side Side => hearingInstrument != null ? (hearingInstrument.Side != HearingInstrumentSide.Left ? Side.Right : Side.Left) : preferredSide;

		/// <summary>
		/// Gate for nearly every live read and write below; only the Ready state counts, so a bound
		/// instrument that is still detecting is not available.
		/// </summary>
		public bool Available => hearingInstrument != null && hearingInstrument.State == HearingInstrumentState.Ready;

		public bool IsSoundProcessorDemo => hearingInstrumentIsDemo;

		/// <summary>
		/// Derived in two lookups from Model, so while disconnected it follows the cached model
		/// string.
		/// </summary>
		public SoundProcessorFamily Family => Constants.GetSoundProcessorFamilyFromSoundProcessorModel(Constants.GetSoundProcessorModelFromDeviceModel(Model));

		public bool VolumeMute
		{
			// Same pattern as the other live getters: refresh the field while Available, and if
			// the read throws, drop the instrument with Disconnect and return the last stored
			// value.
			get
			{
				if (Available)
				{
					try
					{
						volumeMute = hearingInstrument.MicrophoneVolume.Muted;
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return volumeMute;
			}

			set
			{
				if (!Available) return;

				// Monitor locks are re-entrant, so setting VolumeLevel inside this block takes
				// volumeLevelSetLock again on the same thread without deadlocking.
				lock (volumeLevelSetLock)
				{
					volumeMute = value;

					if (volumeMute)
					{
						// Saves the current level on the app's scale, e.g. raw 57 becomes 3. It
						// then writes level 0 unmuted through VolumeLevel, and finally writes a
						// muted Volume built from whatever CurrentVolume the instrument reports
						// after that write.
						micLevelValueBeforeMute = TranslateFromSoundProcessorLevel(hearingInstrument.MicrophoneVolume.CurrentVolume);
						VolumeLevel = 0;
						hearingInstrument.MicrophoneVolume = new Volume(hearingInstrument.MicrophoneVolume.CurrentVolume, value);
					}
					else
					{
						// Unmute converts the saved level back, e.g. 3 becomes raw 57, and writes
						// it together with Muted = false.
						hearingInstrument.MicrophoneVolume = new Volume((byte)TranslateToSoundProcessorLevel(micLevelValueBeforeMute), value);
					}
				}
			}
		}

		public BatteryLevel BatteryLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						return GetBatteryLevelFromValue(hearingInstrument.BatteryLevel);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				// While unavailable or after a failed read the battery is reported as High.
				return BatteryLevel.High;
			}
		}

		/// <summary>
		/// Buckets the raw value: 3 or less is Low, above 7 is High, and 4 to 7 (e.g. 5) is Mid.
		/// Being virtual, it can be overridden with other thresholds.
		/// </summary>
		protected virtual BatteryLevel GetBatteryLevelFromValue(int batteryLevelValue)
		{
			if (batteryLevelValue <= 3)
			{
				return BatteryLevel.Low;
			}

			if (batteryLevelValue > 7)
			{
				return BatteryLevel.High;
			}

			return BatteryLevel.Mid;
		}

		public string SerialNumber
		{
			get
			{
				if (Available)
				{
					try
					{
						// The serial is prefixed with the private label id unless the model string
						// equals Demo, in which case the raw serial is returned.
						bool isDemo = string.Equals(Model, "Demo");
						var serialNumber = hearingInstrument.Info.SerialNumber;

						return isDemo ? serialNumber : $"{hearingInstrument.Info.PrivateLabelId}{serialNumber}";
					}
					catch (Exception)
					{
						Disconnect();
					}
				}
				return serialNumberCachedValue;
			}
		}

		public string LastFittedID
		{
			get
			{
				if (Available)
				{
					try
					{
						return hearingInstrument.LastFittedId.ToString();
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return lastFittedIdCachedValue;
			}
		}

		public float TotalUpTime
		{
			get
			{
				// This and the other data-log properties read SoundProcessorDataLogging, which
				// ReadDataLog sets; while it is not valid they report zero or an empty dictionary.
				return SoundProcessorDataLogging.IsValid ? (float)SoundProcessorDataLogging.TotalUseTime : 0f;
			}
		}

		public SoundProcessorDataLogging SoundProcessorDataLogging { get; private set; }

		public IReadOnlyDictionary<int, float> UpTimePerProgram
		{
			get
			{
				// Keys are 1-based program numbers: the first entry of UseTimePerPreset becomes
				// key 1, the sixth becomes key 6.
				return SoundProcessorDataLogging.IsValid
				  ? SoundProcessorDataLogging.UseTimePerPreset.Select((value, index) => (value, index))
					.ToDictionary(x => x.index + 1, x => (float)x.value)
				  : new Dictionary<int, float>();
			}
		}

		public float TotalTimeInPhoneStreaming => SoundProcessorDataLogging.IsValid ? (float)SoundProcessorDataLogging.UseTimeInPhoneStreaming : 0f;

		/// <summary>
		/// Takes the sixth per-preset entry (index 5), which UpTimePerProgram exposes as key 6.
		/// </summary>
		public float TotalTimeInWirelessStreaming => SoundProcessorDataLogging.IsValid ? (float)SoundProcessorDataLogging.UseTimePerPreset.ElementAt(5) : 0f;

		/// <summary>
		/// True when the instrument reports a non-empty OtherId; false with no instrument bound.
		/// </summary>
		public bool HasBimodalPair => !string.IsNullOrEmpty(hearingInstrument?.Info.OtherId);

		public string Model => !Available ? modelCachedValue : HearingInstrumentInfoExtensions.GetModel(hearingInstrument.Info);

		public string ImplantId { get; private set; }

		public ProductModel ProductModel => !Available ? productModelCachedValue : HearingInstrumentInfoExtensions.GetImplantModel(hearingInstrument.Info).ToEnum<ProductModel>();

		/// <summary>
		/// The device type is the part of ModelNumber before the first slash, parsed to the enum; a
		/// ModelNumber without a slash is used whole.
		/// </summary>
		public DeviceType DeviceType => !Available ? deviceTypeCachedValue : hearingInstrument.Info.ModelNumber.Split('/')[0].ToEnum<DeviceType>();

		public string Manufacturer => "Callano";

		public int ActiveProgramNumber
		{
			get
			{
				if (Available)
				{
					try
					{
						// SelectedProgramIndex is zero-based and program numbers are 1-based; the
						// -1 below means no program number is known.
						return (int)hearingInstrument.SelectedProgramIndex + 1;
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return -1;
			}
		}

		public int Rssi
		{
			get
			{
				if (Available)
				{
					try
					{
						// Shifts the moving-average percentage down by 100, so 80 percent reads as
						// -20 and 100 percent as 0; the -100 fallback equals a 0 percent reading.
						return hearingInstrument.RSSI.MovingAveragePercent - 100;
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return -100;
			}
		}

		public bool IsInLiveListenMode
		{
			get
			{
				if (Available)
				{
					try
					{
						// Only the Program5LiveListen slot is tested here.
						return hearingInstrument.SelectedProgramIndex == ProgramIndex.Program5LiveListen;
					}
					catch (Exception)
					{
						Disconnect();
					}
				}
				return false;
			}
		}

		public string ProgramId
		{
			get
			{
				return programId;
			}
			set
			{
				// Null assignments are ignored, so ProgramId keeps the previous id.
				if (value == null) return;

				programId = value;
			}
		}

		public int BassLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						// Gain bytes are divided by GAIN_RESOLUTION_COEFFICIENT with integer
						// division, which truncates toward zero, e.g. 9 reads as 2 and -7 as -1.
						return TranslateFromGainLevel(hearingInstrument.GainInfo.Bass);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}
				return 0;
			}
			set
			{
				// Writes only while Available; the value is scaled up and sent through
				// SetBassLevel.
				if (Available)
				{
					SetBassLevel(value);
				}
			}
		}

		public int TrebleLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						return TranslateFromGainLevel(hearingInstrument.GainInfo.Treble);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return 0;
			}
			set
			{
				if (Available)
				{
					SetTrebleLevel(value);
				}
			}
		}

		public int MiddleLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						return TranslateFromGainLevel(hearingInstrument.GainInfo.Middle);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return 0;
			}
			set
			{
				if (Available)
				{
					SetMiddleLevel(value);
				}
			}
		}

		public int VolumeLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						// A muted microphone reads as level 0 even though the instrument keeps its
						// CurrentVolume.
						volumeLevel = hearingInstrument.MicrophoneVolume.Muted ? 0 : TranslateFromSoundProcessorLevel(hearingInstrument.MicrophoneVolume.CurrentVolume);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return volumeLevel;
			}
			set
			{
				// Reads hearingInstrument without an Available check, so callers must use it only
				// while an instrument is bound; VolumeMute calls it from inside its own lock.
				lock (volumeLevelSetLock)
				{
					var originalVolume = hearingInstrument.MicrophoneVolume;
					// Converts to the instrument's scale, e.g. level 3 gives 57, and clears Muted,
					// so setting any level also unmutes.
					originalVolume.CurrentVolume = (byte)TranslateToSoundProcessorLevel(value);
					originalVolume.Muted = false;
					hearingInstrument.MicrophoneVolume = originalVolume;
				}
			}
		}

		public int StreamingLevel
		{
			get
			{
				if (Available)
				{
					try
					{
						// Mirrors VolumeLevel for the streaming channel held in DeviceVolume.
						streamingLevel = hearingInstrument.DeviceVolume.Muted ? 0 : TranslateFromSoundProcessorLevel(hearingInstrument.DeviceVolume.CurrentVolume);
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return streamingLevel;
			}
			set
			{
				// Shares streamingLevelSetLock with StreamingMute, whose setter calls this one
				// while already holding it.
				lock (streamingLevelSetLock)
				{
					var originalVolume = hearingInstrument.DeviceVolume;
					originalVolume.CurrentVolume = (byte)TranslateToSoundProcessorLevel(value);
					originalVolume.Muted = false;
					hearingInstrument.DeviceVolume = originalVolume;
				}
			}
		}

		public bool StreamingMute
		{
			get
			{
				if (Available)
				{
					try
					{
						streamingMute = hearingInstrument.DeviceVolume.Muted;
					}
					catch (Exception)
					{
						Disconnect();
					}
				}

				return streamingMute;
			}

			set
			{
				// Same mute and restore sequence as VolumeMute, applied to DeviceVolume and
				// streamLevelValueBeforeMute.
				lock (streamingLevelSetLock)
				{
					streamingMute = value;

					if (streamingMute)
					{
						streamLevelValueBeforeMute = TranslateFromSoundProcessorLevel(hearingInstrument.DeviceVolume.CurrentVolume);
						StreamingLevel = 0;
						hearingInstrument.DeviceVolume = new Volume(hearingInstrument.DeviceVolume.CurrentVolume, value);
					}
					else
					{
						hearingInstrument.DeviceVolume = new Volume((byte)TranslateToSoundProcessorLevel(streamLevelValueBeforeMute), value);
					}
				}
			}
		}

		public string HardwareRevision { get; private set; }

		public string HardwareVersion => HardwareRevision;

		public string FirmwareRevision
		{
			get
			{
				// Demo instruments report NA; when unavailable, the value cached at connect time
				// is returned.
				if (Available && !hearingInstrumentIsDemo)
				{
					return hearingInstrument.Info.FirmwareRevision;
				}
				else if (Available && hearingInstrumentIsDemo)
				{
					return "NA";
				}

				return firmwareRevisionCachedValue;
			}
		}

		public string FirmwareVersion
		{
			get
			{
				// The Coho family check runs first, so a Coho instrument returns its raw firmware
				// revision even in demo mode; other families format the version through
				// GetFirmwareVersion.
				if (Available && Family == SoundProcessorFamily.Coho)
				{
					return hearingInstrument.Info.FirmwareRevision;
				}
				else if (Available && !hearingInstrumentIsDemo)
				{
					return HearingInstrumentInfoExtensions.GetFirmwareVersion(hearingInstrument.Info);
				}
				else if (Available && hearingInstrumentIsDemo)
				{
					return "NA";
				}

				return firmwareVersionCachedValue;
			}
		}

		public string Identifier
		{
			get
			{
				// Empty while unavailable; otherwise the instrument's UUID, which
				// SetHearingInstrument and the state handler store in settings for this side.
				if (!Available) return string.Empty;

				return hearingInstrument.UUID;
			}
		}

		public SoundProcessorState State
		{
			get
			{
				// Maps Ready to Connected and DetectingDevice to Connecting; any other state, or
				// no instrument, is Disconnected.
				if (hearingInstrument == null) return SoundProcessorState.Disconnected;

				switch (hearingInstrument.State)
				{
					case HearingInstrumentState.Ready:
						return SoundProcessorState.Connected;
					case HearingInstrumentState.DetectingDevice:
						return SoundProcessorState.Connecting;
					default:
						return SoundProcessorState.Disconnected;
				}
			}
		}

		/// <summary>
		/// Demo instruments always report control sync as enabled; otherwise the flag comes from
		/// ReadControlSyncState.
		/// </summary>
		public bool ControlSyncEnabled => hearingInstrumentIsDemo || controlSyncEnabled;

		public bool HasSoundProcessor => hearingInstrument != null;

		public int NumberOfPrograms => hearingInstrument?.AvailablePrograms.Count ?? 0;

		public byte[] Hiid => hearingInstrument?.Info.HIID;

		public int GetFWVersionToCDIOrFDIVersion
		{
			get
			{
				// Uses HasSoundProcessor rather than Available, so it answers from a bound
				// instrument in any state; 0 when none is bound.
				if (!HasSoundProcessor) return 0;

				return HearingInstrumentInfo.GetFWVersionToCDIOrFDIVersion(hearingInstrument.Info.FirmwareRevision, true);
			}
		}

		public string Directionality
		{
			// The directionality and noise properties read and write named features on the program
			// whose Index equals the selected slot, found by GetActiveProgram; setters also
			// publish a log entry through LogPropertyChange.
			get => GetActiveProgram().GetCurrentFeatureValueNameForFeatureWithName("Directionality.BeamwidthLevel");
			set
			{
				GetActiveProgram().SetCurrentFeatureValueForFeatureWithName("Directionality.BeamwidthLevel", value, false);

				LogPropertyChange(nameof(Directionality), value);
			}
		}

		public string BackgroundNoiseReduction
		{
			get
			{
				// An empty or null feature value is reported as Off.
				var backgroundNoiseReductionValue = GetActiveProgram().GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode");

				if (!string.IsNullOrEmpty(backgroundNoiseReductionValue))
				{
					return backgroundNoiseReductionValue;
				}

				return "Off";
			}
			set
			{
				GetActiveProgram().SetCurrentFeatureValueForFeatureWithName("Pnr.Mode", value, false);

				LogPropertyChange(nameof(BackgroundNoiseReduction), value);
			}
		}

		public string WindNoiseReduction
		{
			get => GetActiveProgram().GetCurrentFeatureValueNameForFeatureWithName("WindNoiseReduction");
			set
			{
				GetActiveProgram().SetCurrentFeatureValueForFeatureWithName("WindNoiseReduction", value, false);

				LogPropertyChange(nameof(WindNoiseReduction), value);
			}
		}

		public string ImpulseNoiseReduction
		{
			get
			{
				var impulseNoiseReductionValue = GetActiveProgram().GetCurrentFeatureValueNameForFeatureWithName("ImpulseNoiseReductionModeRecipe");
				if (!string.IsNullOrEmpty(impulseNoiseReductionValue))
				{
					return impulseNoiseReductionValue;
				}

				return "Off";
			}
			set
			{
				GetActiveProgram().SetCurrentFeatureValueForFeatureWithName("ImpulseNoiseReductionModeRecipe", value, false);

				LogPropertyChange(nameof(ImpulseNoiseReduction), value);
			}
		}

		/// <summary>
		/// Both the active and the activating mix-in states count as mix-in mode.
		/// </summary>
		public bool IsInMixInMode => hearingInstrument != null && (hearingInstrument.MixInState == HIMixInState.MixInActive || hearingInstrument.MixInState == HIMixInState.MixInActivating);

		public bool IsPairedOnOsLevel => hearingInstrument?.LLBondState == HILLBondState.Paired;

		/// <summary>
		/// Moves the app's active program from the one stored under ProgramId to the given one.
		/// With applyToSoundProcessor it publishes ProgramWillChange, then either applies settings
		/// in place or writes the device slot. Without it, only related programs get their settings
		/// applied and other cases just raise ActiveProgramChanged. Does nothing while unavailable.
		/// </summary>
		public void ChangeProgram(Program program, bool applyToSoundProcessor)
		{
			if (!Available) return;

			try
			{
				// The outgoing program is the one stored under ProgramId, or else the Original,
				// Streaming or LiveListen program with the active number on the new program's
				// side; if neither exists, the dereference below throws and the catch runs.
				Program currentProgram = programRepository.GetById(ProgramId) ?? programRepository.Programs.FirstOrDefault(x => x.ProgramNumber == ActiveProgramNumber
					&& x.Side == program.Side
					&& (x.ProgramType == ProgramType.Original || x.ProgramType == ProgramType.Streaming || x.ProgramType == ProgramType.LiveListen));
				currentProgram.IsActive = false;
				ActiveProgramChanging?.Invoke(this, EventArgs.Empty);

				// The new program is marked active here only when one of the two is a user-defined
				// child of the other.
				if ((program.IsUserDefined && program.ParentId == currentProgram.Id) || (currentProgram.IsUserDefined && currentProgram.ParentId == program.Id))
				{
					program.IsActive = true;
				}
				ProgramId = program.Id;

				if (applyToSoundProcessor)
				{
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ProgramWillChange, Side = Side });

					// Programs are related when one is the other's parent or both share a parent.
					// Related programs stay on the device's current slot, so only gains, noise
					// features, melody and LED pattern are applied.
					if ((!string.IsNullOrEmpty(currentProgram.ParentId) && currentProgram.ParentId == program.Id) || (!string.IsNullOrEmpty(program.ParentId) && program.ParentId == currentProgram.Id)
						|| (!string.IsNullOrEmpty(currentProgram.ParentId) && !string.IsNullOrEmpty(program.ParentId) && currentProgram.ParentId == program.ParentId))
					{
						SetBassMidTrebleAndProgramFeaturesAndNotifyProgramChange(program);
						PlayMelodyWhenProgramSelected(program);
						IndicateVisualPatternWhenProgramSelected(program);
					}
					else
					{
						{
							// Raising this flag before writing SelectedProgramIndex keeps the
							// device's change notification from being handled as an outside
							// change; the completion handler clears it.
							programChangePerformedWithinApplication = true;
							// Program numbers are 1-based and slots zero-based: program 3 selects
							// index 2.
							ProgramIndex theProgramIndex = (ProgramIndex)(program.ProgramNumber - 1);
							// The completion handler runs in both branches, so stored gains and
							// features are applied even when the slot is already selected.
							if (hearingInstrument.SelectedProgramIndex == theProgramIndex)
							{
								HandleProgramChangeCompletedWithinApplication();
							}
							else
							{
								hearingInstrument.SelectedProgramIndex = theProgramIndex;
								HandleProgramChangeCompletedWithinApplication();
							}
						}
					}
				}
				else
				{
					if ((!string.IsNullOrEmpty(currentProgram.ParentId) && currentProgram.ParentId == program.Id) || (!string.IsNullOrEmpty(program.ParentId) && program.ParentId == currentProgram.Id)
							|| (!string.IsNullOrEmpty(currentProgram.ParentId) && !string.IsNullOrEmpty(program.ParentId) && currentProgram.ParentId == program.ParentId))
					{
						SetBassMidTrebleAndProgramFeaturesAndNotifyProgramChange(program);
						PlayMelodyWhenProgramSelected(program);
						IndicateVisualPatternWhenProgramSelected(program);
					}
					else
					{
						// With no device write and unrelated programs, only subscribers are told;
						// no gains or features are sent.
						ActiveProgramChanged?.Invoke(this, new ProgramChangedEventArgs(program.Id, Side));
					}
				}
			}
			catch
			{
				// Any failure drops the instrument and publishes ProgramDidChange, after
				// ProgramWillChange may already have been published.
				Disconnect();
				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ProgramDidChange, Side = Side });
			}
		}

		/// <summary>
		/// Rebinds the device: handlers are removed from the previous instrument first so it no
		/// longer raises events here, then the state is cached and handlers attach to the new one.
		/// RSSI updates are not attached here; StartReadingRssiLevel does that. If the new
		/// instrument is already Ready, its identifier is stored and the full connect sequence runs
		/// before the task completes.
		/// </summary>
		public async Task SetHearingInstrument(IHearingInstrument hearingInstrument, bool isDemo)
		{
			if (this.hearingInstrument != null)
			{
				this.hearingInstrument.RSSIUpdated -= HandleRssiUpdated;
				this.hearingInstrument.ConnectionProgressChanged -= HandleConnectionProgressChanged;
				this.hearingInstrument.PropertyChanged -= HandleHearingInstrumentPropertyChanged;
				this.hearingInstrument.ProgramChangeCompleted -= HandleProgramChangeCompletedWithinApplication;
			}

			// Caching the state now lets the state handler skip a later notification that reports
			// this same state.
			hearingInstrumentStateCached = hearingInstrument.State;
			hearingInstrumentIsDemo = isDemo;
			this.hearingInstrument = hearingInstrument;
			this.hearingInstrument.ConnectionProgressChanged += HandleConnectionProgressChanged;
			this.hearingInstrument.PropertyChanged += HandleHearingInstrumentPropertyChanged;
			currentlySelectedProgramIndex = this.hearingInstrument.SelectedProgramIndex;

			this.hearingInstrument.ProgramChangeCompleted += HandleProgramChangeCompletedWithinApplication;

			if (Available)
			{
				Mvx.IoCProvider.Resolve<ISettingsService>().SetSoundProcessorIdentifier(Side, Identifier);
				await HandleSoundProcessorConnected();
			}
		}

		/// <summary>
		/// Detaches every handler, including RSSI, and drops the reference, which makes Available
		/// false so getters fall back to cached values. It raises no event itself and is what every
		/// failing getter calls.
		/// </summary>
		public void Disconnect()
		{
			if (hearingInstrument != null)
			{
				hearingInstrument.RSSIUpdated -= HandleRssiUpdated;
				hearingInstrument.ConnectionProgressChanged -= HandleConnectionProgressChanged;
				hearingInstrument.PropertyChanged -= HandleHearingInstrumentPropertyChanged;
				hearingInstrument.ProgramChangeCompleted -= HandleProgramChangeCompletedWithinApplication;
				hearingInstrument = null;
			}

			hearingInstrumentIsDemo = false;
		}

		/// <summary>
		/// Builds app Program objects from the instrument's slots for the given side and returns an
		/// empty list when unavailable. Demo instruments expose only programs whose names are in
		/// SUPPORTED_DEMO_PROGRAMS.
		/// </summary>
		public List<Program> ExtractProgramsFromSoundProcessor(ProgramSide side)
		{
			var extractedPrograms = new List<Program>();

			if (!Available)
				return extractedPrograms;

			IReadOnlyList<IProgram> programs;

			if (!hearingInstrumentIsDemo)
			{
				programs = hearingInstrument.AvailablePrograms;
			}
			else
			{
				programs = hearingInstrument.AvailablePrograms.Where(program => Constants.SUPPORTED_DEMO_PROGRAMS.Contains(program.Name)).ToList();
			}

			// Streaming icon indices start at 100 when there is at most one streaming program and
			// at 101 otherwise, then count up per streaming program: two give 101 and 102, a
			// single one gives 100.
			var indexForFirstPlusStreamingProgram = programs.Count(p => p.IsStreamingProgram) <= 1
				? 100
				: 101;

			// Read once so every program is compared against the same active number.
			var activeProgramNumber = ActiveProgramNumber;

			foreach (var sideProgram in programs)
			{
				var programNumberIcon = 1;
				ProgramType programType = ProgramType.Original;

				var programName = sideProgram.Name;
				var programNumber = (int)sideProgram.Index + 1;
				var isStreaming = sideProgram.IsStreamingProgram;

				var backgroundNoiseReductionValue = sideProgram.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode");
				var impulseNoiseReductionValue = sideProgram.GetCurrentFeatureValueNameForFeatureWithName("ImpulseNoiseReductionModeRecipe");
				if (string.IsNullOrEmpty(backgroundNoiseReductionValue))
				{
					backgroundNoiseReductionValue = "Off";
				}

				if (string.IsNullOrEmpty(impulseNoiseReductionValue))
				{
					impulseNoiseReductionValue = "Off";
				}

				programNumberIcon = Constants.GetIconIndexForProgramName(programName);

				if (isStreaming)
				{
					programNumberIcon = indexForFirstPlusStreamingProgram++;
					programType = ProgramType.Streaming;
					// Streaming programs are renamed. Coho devices use Streamer; others use
					// MiniMic for telecoil, phone or remote-mic accessories and TV Streamer for
					// anything else. The renamed value is what the repository lookup below
					// matches.
					if (Family == SoundProcessorFamily.Coho)
					{
						programName = "Streamer";
					}
					else
					{
						if (sideProgram.DeviceType == ProgramDeviceType.Telecoil || sideProgram.AccessoryType == ProgramAccessoryType.BluetoothLowEnergyPhone ||
											sideProgram.AccessoryType == ProgramAccessoryType.BluetoothRemoteMic || sideProgram.AccessoryType == ProgramAccessoryType.DECTPhone ||
											sideProgram.AccessoryType == ProgramAccessoryType.GenericAudioPhone)
						{
							programName = "MiniMic";
						}
						else
						{
							programName = "TV Streamer";
						}
					}
				}

				// The Program5LiveListen slot overrides any streaming icon and type with icon 6
				// and LiveListen.
				if (sideProgram.Index == ProgramIndex.Program5LiveListen)
				{
					programNumberIcon = 6;
					programType = ProgramType.LiveListen;
				}

				// Reuses the Id of a stored program with the same side, name and number; with no
				// match the new Program gets an empty id.
				var currentProgram = programRepository.Programs.FirstOrDefault(p => p.Side == side && p.Name == programName && p.ProgramNumber == programNumber);

				var programNameId = currentProgram != null ? currentProgram.Id : string.Empty;

				var updatedProgram = new Program(programName, string.Empty, side, programNumber, IconHelper.GetIconPathForOriginalProgramIconIndex(programNumberIcon),
						0, 0, 0, null, hearingInstrumentIsDemo, programType, programNameId,
						-1, false, programNumber == activeProgramNumber, backgroundNoiseReductionValue, impulseNoiseReductionValue);

				// Only the active non-live-listen program gets the instrument's current bass,
				// middle and treble; the others keep zeros.
				if (updatedProgram.ProgramType != ProgramType.LiveListen && updatedProgram.IsActive)
				{
					updatedProgram.BassLevel = BassLevel;
					updatedProgram.MiddleLevel = MiddleLevel;
					updatedProgram.TrebleLevel = TrebleLevel;
				}

				updatedProgram.Enabled = true;

				extractedPrograms.Add(updatedProgram);
			}

			return extractedPrograms;
		}

		public void PlayMelody(Melody melody)
		{
			if (Available)
			{
				hearingInstrument.Melody = Constants.GetHearingInstrumentMelody(melody);
			}
		}

		public bool HasVisualIndicator => Constants.SOUND_PROCESSOR_MODELS_WITH_VISUAL_INDICATOR.Contains(Constants.GetSoundProcessorModelFromDeviceModel(Model));

		/// <summary>
		/// Gated on the model supporting a visual indicator rather than on Available.
		/// </summary>
		public void IndicatePattern(VisualIndication visualIndication)
		{
			if (HasVisualIndicator)
			{
				hearingInstrument.Led = Constants.GetLedForVisualIndication(visualIndication);
			}
		}

		public void StartReadingRssiLevel()
		{
			if (Available)
			{
				// Removing before adding keeps repeated calls from subscribing the handler twice.
				hearingInstrument.RSSIUpdated -= HandleRssiUpdated;
				hearingInstrument.RSSIUpdated += HandleRssiUpdated;
			}
		}

		public void StopReadingRssiLevel()
		{
			if (Available)
			{
				hearingInstrument.RSSIUpdated -= HandleRssiUpdated;
			}
		}

		/// <summary>
		/// Reads the current GainInfo, replaces all three bands and writes it back. The silent flag
		/// is inverted for SetGainInfo's second argument, while the single-band setters always pass
		/// true.
		/// </summary>
		public void SetProgramBassMiddleAndTrebleLevel(int bassLevel, int middleLevel, int trebleLevel, bool silent)
		{
			if (Available)
			{
				GainInfo gainInfo = hearingInstrument.GainInfo;

				gainInfo.Bass = TranslateToGainLevel(bassLevel);
				gainInfo.Middle = TranslateToGainLevel(middleLevel);
				gainInfo.Treble = TranslateToGainLevel(trebleLevel);

				hearingInstrument.SetGainInfo(gainInfo, !silent);
			}
		}

		public int GetNumberOfPrograms()
		{
			return hearingInstrument?.AvailablePrograms.Count ?? 0;
		}

		public IList<string> GetProgramTypesOrderByProgramNumber()
		{
			var programTypes = new List<string>();

			if (hearingInstrument != null)
			{
				programTypes.AddRange(hearingInstrument.AvailablePrograms.Select(program => program.Name));
				return programTypes;
			}

			return programTypes;
		}

		public Program GetLiveListenProgram(ProgramSide side)
		{
			if (Available)
			{
				// Takes the first slot at either live-listen index; null when there is none or the
				// device is unavailable.
				var liveListenProgram = hearingInstrument.AvailablePrograms.FirstOrDefault(program => program.Index == ProgramIndex.Program5LiveListen || program.Index == ProgramIndex.Program6LiveListen);

				if (liveListenProgram != null)
				{
					var backgroundNoiseReductionValue = liveListenProgram.GetCurrentFeatureValueNameForFeatureWithName("Pnr.Mode");
					var impulseNoiseReductionValue = liveListenProgram.GetCurrentFeatureValueNameForFeatureWithName("ImpulseNoiseReductionModeRecipe");
					// Numbers the live-listen program after all stored programs on that side: with
					// five stored it becomes 6.
					var programNumber = programRepository.Programs.Count(p => p.Side == side) + 1;
					const int programIconIndex = 6;
					var icon = string.Format("sp_program_{0}_selected.png", programIconIndex);

					return new Program(liveListenProgram.Name, string.Empty, side, programNumber, icon, 0, 0, 0, null, false, ProgramType.LiveListen, null, 0, false, false, String.Empty, String.Empty)
					{
						BackgroundNoiseReduction = backgroundNoiseReductionValue,
						ImpulseNoiseReduction = impulseNoiseReductionValue,
						Enabled = true
					};
				}
			}

			return null;
		}

		public async Task<SoundProcessorDataLogging> ReadDataLog()
		{
			// The lock is held across the awaited read, so a second caller waits and then performs
			// its own read.
			using (await readDatalogAsyncLock.LockAsync())
			{
				if (hearingInstrumentIsDemo)
				{
					// Demo data is generated locally, and no DataLogChanged message is published
					// for it.
					SoundProcessorDataLogging = DataLogHelper.CreateDemoSoundProcessorDataLoggingInformation();
				}
				else
				{
					SoundProcessorDataLogging = await DataLogHelper.ReadSoundProcessorDataLoggingInformation(this, hearingInstrument, connectionManager.GetHIPlatformBindingForHI(hearingInstrument));
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.DataLogChanged, Side = Side });
				}

				return SoundProcessorDataLogging;
			}
		}

		/// <summary>
		/// Writes a preset's band gains and crossovers in one SetGainInfo call, then sets the noise
		/// features on the active program. Middle gain is written only when the preset supports it,
		/// and MidOffset must then have a value; the high crossover needs both support and a value.
		/// </summary>
		public void ApplyPreset(IPreset preset)
		{
			if (Available)
			{
				GainInfo gainInfo = hearingInstrument.GainInfo;

				gainInfo.Bass = TranslateToGainLevel(preset.BassOffSet);

				if (preset.IsMiddleSupported)
				{
					gainInfo.Middle = TranslateToGainLevel(preset.MidOffset.Value);
				}

				gainInfo.Treble = TranslateToGainLevel(preset.TrebleOffset);
				// An unlisted cutoff such as 800 throws ArgumentOutOfRangeException here, before
				// SetGainInfo, so none of the gain changes reach the instrument.
				gainInfo.CrossoverFrequencyLowSelector = GetCrossoverFrequencyType(preset.FirstCutOffFrequency);

				if (preset.IsMiddleSupported)
				{
					if (preset.SecondCutOffFrequency.HasValue)
					{
						gainInfo.CrossoverFrequencyHighSelector = GetCrossoverFrequencyType(preset.SecondCutOffFrequency.Value);
					}
				}

				hearingInstrument.SetGainInfo(gainInfo, true);
				BackgroundNoiseReduction = preset.BackgroundNoiseReduction;
				ImpulseNoiseReduction = preset.ImpulseNoiseReduction;
			}
		}

		/// <summary>
		/// Each single-band setter reads the whole GainInfo, changes one band and writes it back,
		/// leaving the other bands as the instrument reported them.
		/// </summary>
		private void SetBassLevel(int value)
		{
			GainInfo gainInfo = hearingInstrument.GainInfo;

			gainInfo.Bass = TranslateToGainLevel(value);

			hearingInstrument.SetGainInfo(gainInfo, true);
		}

		private void SetMiddleLevel(int value)
		{
			GainInfo gainInfo = hearingInstrument.GainInfo;

			gainInfo.Middle = TranslateToGainLevel(value);

			hearingInstrument.SetGainInfo(gainInfo, true);
		}

		private void SetTrebleLevel(int value)
		{
			GainInfo gainInfo = hearingInstrument.GainInfo;

			gainInfo.Treble = TranslateToGainLevel(value);

			hearingInstrument.SetGainInfo(gainInfo, true);
		}

		/// <summary>
		/// Applies a program's sound settings and announces the change. Non-base types send their
		/// stored levels and features. Original and Streaming programs are reset to zero gains and
		/// their initial noise features. LiveListen sends nothing. In every case
		/// ActiveProgramChanged is raised and ProgramDidChange is published.
		/// </summary>
		private void SetBassMidTrebleAndProgramFeaturesAndNotifyProgramChange(Program program)
		{
			if (program.ProgramType != ProgramType.Original && program.ProgramType != ProgramType.Streaming && program.ProgramType != ProgramType.LiveListen)
			{
				// For user defined and plus presets
				SetProgramBassMiddleAndTrebleLevel(program.BassLevel, program.MiddleLevel, program.TrebleLevel, true);
				BackgroundNoiseReduction = program.BackgroundNoiseReduction;
				ImpulseNoiseReduction = program.ImpulseNoiseReduction;
			}
			else if (program.ProgramType != ProgramType.LiveListen)
			{
				// For original and +streaming presets
				program.ResetBassMiddleTrebleLevels();
				SetProgramBassMiddleAndTrebleLevel(0, 0, 0, true);

				program.BackgroundNoiseReduction = program.InitialBackgroundNoiseReduction;
				program.ImpulseNoiseReduction = program.InitialImpulseNoiseReduction;
				BackgroundNoiseReduction = program.BackgroundNoiseReduction;
				ImpulseNoiseReduction = program.ImpulseNoiseReduction;
			}

			ActiveProgramChanged?.Invoke(this, new ProgramChangedEventArgs(program.Id, Side));
			messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ProgramDidChange, Side = Side });
		}

		/// <summary>
		/// Returns null when no available program has the selected index, e.g. while the slot list
		/// is empty.
		/// </summary>
		private IProgram GetActiveProgram()
		{
			return hearingInstrument.AvailablePrograms.FirstOrDefault(p => p.Index == hearingInstrument.SelectedProgramIndex);
		}

		/// <summary>
		/// Async void because it is an event handler, so exceptions thrown after the await do not
		/// reach the code that raised PropertyChanged.
		/// </summary>
		private async void HandleHearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Volume changes publish both a level and a mute message because one Volume value
				// carries both.
				case nameof(IHearingInstrument.MicrophoneVolume):
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.MicrophoneVolumeChange, Side = Side });
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.MuteChange, Side = Side });
					break;
				case nameof(IHearingInstrument.DeviceVolume):
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.StreamingVolumeChange, Side = Side });
					messenger.Publish<DeviceUpdateMessage>(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.MuteChange, Side = Side });
					break;
				case nameof(IHearingInstrument.BatteryLevel):
					messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.BatteryChange, Side = Side });
					break;
				case nameof(IHearingInstrument.State):
					await HandleHearingInstrumentConnectedStatePropertyChanged();
					break;
				case nameof(IHearingInstrument.SelectedProgramIndex):
					HandleProgramChangeCompletedOutsideApplication();
					break;
				case nameof(IHearingInstrument.MixInState):
					MixInModeChanged?.Invoke(this, EventArgs.Empty);
					break;
			}
		}

		private async Task HandleHearingInstrumentConnectedStatePropertyChanged()
		{
			// Only a real state change is acted on. Ready runs the connect sequence,
			// DetectingDevice reports Connecting, and any other state reports a lost connection.
			if (hearingInstrumentStateCached != hearingInstrument.State)
			{
				hearingInstrumentStateCached = hearingInstrument.State;

				if (Available)
				{
					currentlySelectedProgramIndex = hearingInstrument.SelectedProgramIndex;
					Mvx.IoCProvider.Resolve<ISettingsService>().SetSoundProcessorIdentifier(Side, Identifier);
					await HandleSoundProcessorConnected();
				}
				else if (HasSoundProcessor && State == SoundProcessorState.Connecting)
				{
					ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionChangeReason.Connecting));
				}
				else
				{
					HandleConnectionLost();
				}
			}
		}

		private void HandleConnectionProgressChanged(IHearingInstrument instrument)
		{
			// Progress below 1 while detecting reports Connecting; any other progress update while
			// not Ready is treated as a lost connection.
			if (hearingInstrument.ConnectingProgress < 1 && hearingInstrument?.State == HearingInstrumentState.DetectingDevice)
			{
				Connecting?.Invoke(this, EventArgs.Empty);
			}
			else if (!Available)
			{
				HandleConnectionLost();
			}
		}

		private void HandleConnectionLost()
		{
			// Uses the last remembered slot, not the instrument, to decide whether live listen has
			// ended.
			if (currentlySelectedProgramIndex == ProgramIndex.Program5LiveListen
									|| currentlySelectedProgramIndex == ProgramIndex.Program6LiveListen)
			{
				LiveListenModeEnded?.Invoke(this, EventArgs.Empty);
			}

			ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionChangeReason.ConnectionLost));
		}

		/// <summary>
		/// Called by ChangeProgram and also subscribed to the instrument's ProgramChangeCompleted
		/// event. It applies the program stored under ProgramId, marks it active and persists it.
		/// While unavailable it returns early and the flag stays set.
		/// </summary>
		private void HandleProgramChangeCompletedWithinApplication()
		{
			if (!Available) return;

			var programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
			var currentProgram = programRepository.GetById(ProgramId);

			if (currentProgram != null)
			{
				SetBassMidTrebleAndProgramFeaturesAndNotifyProgramChange(currentProgram);
				currentProgram.IsActive = true;
				programRepository.Update(currentProgram);
			}

			programChangePerformedWithinApplication = false;
		}

		/// <summary>
		/// Connect sequence: data log, hardware revision, then control sync, each awaited in order.
		/// CacheValuesOnConnect runs while Available, so the getters it calls return live values
		/// rather than the caches being filled. The four final messages make listeners refresh
		/// volume, mute and battery.
		/// </summary>
		private async Task HandleSoundProcessorConnected()
		{
			try
			{
				await ReadDataLog();
				await ReadHardwareRevision();
				await ReadControlSyncValue();
				ImplantId = "NA";

				CacheValuesOnConnect();

				ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionChangeReason.Connected));

				if (IsInLiveListenMode)
				{
					LiveListenModeStarted?.Invoke(this, EventArgs.Empty);
				}

				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.MicrophoneVolumeChange, Side = Side });
				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.StreamingVolumeChange, Side = Side });
				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.MuteChange, Side = Side });
				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.BatteryChange, Side = Side });
			}
			catch (BLEDeviceDisconnectedException)
			{
				// The hardware revision and control sync readers catch their own exceptions, so
				// these handlers see failures from the data log read and the steps after it; a
				// disconnect reports ConnectionLost.
				ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionChangeReason.ConnectionLost));
			}
			catch (BLEDeviceWriteException bleWriteException)
			{
				// A write failure is tracked and the device is still reported Connected, though
				// caching, the live-listen check and the refresh messages are skipped.
				exceptionTrackingService.TrackException(
					bleWriteException,
					new Dictionary<string, string>()
					{
						{ "Failed when reading hardware revision, control sync or datalog:", bleWriteException.Message ?? "" },
						{ "Where", $"ConnectionDevice: HandleSoundProcessorConnected" }
					},
					ErrorAttachmentLog.AttachmentWithText(bleWriteException.FlattenException(), "Exception.txt")
				);

				ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionChangeReason.Connected));
			}
		}

		/// <summary>
		/// Demo instruments are always control-sync enabled. Otherwise one read is tried, and on
		/// failure a second after one second; the second result is ignored, so after two failures
		/// controlSyncEnabled keeps its previous value.
		/// </summary>
		private async Task ReadControlSyncValue()
		{
			if (hearingInstrumentIsDemo)
			{
				controlSyncEnabled = true;
			}
			else if (Available)
			{
				var success = await ReadControlSyncState();

				if (!success)
				{
					await Task.Delay(1000);
					await ReadControlSyncState();
				}
			}
		}


		/// <summary>
		/// Same retry-once scheme; after two failed reads HardwareRevision keeps its previous
		/// value, NA for a fresh device.
		/// </summary>
		private async Task ReadHardwareRevision()
		{
			if (hearingInstrumentIsDemo)
			{
				HardwareRevision = "NA";
			}
			else if (Available)
			{
				var success = await ReadHardwareRevisionState();

				if (!success)
				{
					await Task.Delay(1000);
					await ReadHardwareRevisionState();
				}
			}
		}

		/// <summary>
		/// Reads the word through the instrument's platform binding and turns its first four bytes
		/// into an Int32 with BitConverter, which uses the machine's byte order; demo instruments
		/// get NA.
		/// </summary>
		private async Task ReadImplantId()
		{
			if (!hearingInstrumentIsDemo)
			{
				var wordRecognition = await (connectionManager.GetHIPlatformBindingForHI(hearingInstrument)).HIPlatform.Get<GNWordRecognition>();
				await wordRecognition.Read();
				ImplantId = BitConverter.ToInt32(wordRecognition.Data, 0).ToString();
			}
			else
			{
				ImplantId = "NA";
			}
		}

		private async Task<bool> ReadControlSyncState()
		{
			try
			{
				var earpiece = await connectionManager.GetHIPlatformBindingForHI(hearingInstrument).HIPlatform.Get<GNEarPieceConfiguration>();
				await earpiece.Read();
				// Control sync is enabled only when the earpiece configuration reports a dome size
				// of exactly 1.
				controlSyncEnabled = earpiece.GetDomeSize() == 1;

				return true;
			}
			catch (Exception ex)
			{
				exceptionTrackingService.TrackException(
					ex,
					new Dictionary<string, string>()
					{
						{ $"Failed when reading control sync value.", ex.Message ?? "" },
						{ "Where", $"ConnectionDevice: ReadControlSyncState" }
					},
					ErrorAttachmentLog.AttachmentWithText(ex.FlattenException(), "Exception.txt")
				);
				// Failures are tracked with the flattened exception attached and reported as false
				// so the caller can retry.
				return false;
			}
		}

		private async Task<bool> ReadHardwareRevisionState()
		{
			try
			{
				var hardwareVersion = await (connectionManager.GetHIPlatformBindingForHI(hearingInstrument)).HIPlatform.Get<DevInfoHWRevision>();
				await hardwareVersion.Read();
				HardwareRevision = hardwareVersion.GetHardwareRevision();
				return true;
			}
			catch (Exception ex)
			{
				exceptionTrackingService.TrackException(
					ex,
					new Dictionary<string, string>()
					{
						{ $"Failed when reading hardware revision value.", ex.Message ?? "" },
						{ "Where", $"ConnectionDevice: ReadHardwareRevisionState" }
					},
					ErrorAttachmentLog.AttachmentWithText(ex.FlattenException(), "Exception.txt")
				);
				return false;
			}
		}

		/// <summary>
		/// Handles a slot change reported by the instrument; changes the app itself started are
		/// skipped through programChangePerformedWithinApplication. If the stored program's number
		/// differs from the new slot, the Original or Streaming program with that number for this
		/// side or Both becomes current, is applied and persisted. The messages go out whether or
		/// not one was found.
		/// </summary>
		private void HandleProgramChangeCompletedOutsideApplication()
		{
			if (programChangePerformedWithinApplication || !Available) return;

			lock (programChangedLock)
			{
				var programNumber = (int)hearingInstrument.SelectedProgramIndex + 1;
				var programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
				var currentProgram = programRepository.GetById(ProgramId);

				if (currentProgram != null && currentProgram.ProgramNumber != programNumber)
				{
					currentProgram.IsActive = false;
					var programSide = Side == Side.Left ? ProgramSide.Left : ProgramSide.Right;

					var newCurrentProgram = programRepository.Programs.FirstOrDefault(x =>
											  (x.ProgramType == ProgramType.Original || x.ProgramType == ProgramType.Streaming)
											  && (x.Side == programSide || x.Side == ProgramSide.Both)
											  && x.ProgramNumber == programNumber);

					if (newCurrentProgram != null)
					{
						ProgramId = newCurrentProgram.Id;
						SetBassMidTrebleAndProgramFeaturesAndNotifyProgramChange(newCurrentProgram);
						newCurrentProgram.IsActive = true;
						programRepository.Update(newCurrentProgram);
					}
				}

				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ProgramDidChange, Side = Side });
				messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.ActiveProgramChanged, Side = Side });

				// currentlySelectedProgramIndex is updated only on entering or leaving live
				// listen, so moving between two ordinary slots leaves it unchanged.
				if (hearingInstrument.SelectedProgramIndex == ProgramIndex.Program5LiveListen
										|| hearingInstrument.SelectedProgramIndex == ProgramIndex.Program6LiveListen)
				{
					currentlySelectedProgramIndex = hearingInstrument.SelectedProgramIndex;
					LiveListenModeStarted?.Invoke(this, EventArgs.Empty);
				}
				else if (currentlySelectedProgramIndex == ProgramIndex.Program5LiveListen
										|| currentlySelectedProgramIndex == ProgramIndex.Program6LiveListen)
				{
					currentlySelectedProgramIndex = hearingInstrument.SelectedProgramIndex;
					LiveListenModeEnded?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void PlayMelodyWhenProgramSelected(Program program)
		{
			// Streaming and PlusStreaming programs play the streaming melody; program numbers 1 to
			// 4 play their own; any other number plays nothing.
			if (program.ProgramType == ProgramType.PlusStreaming || program.ProgramType == ProgramType.Streaming)
			{
				PlayMelody(Melody.StreamingEnabled);
			}
			else
			{
				switch (program.ProgramNumber)
				{
					case 1:
						PlayMelody(Melody.Program1Selected);
						break;
					case 2:
						PlayMelody(Melody.Program2Selected);
						break;
					case 3:
						PlayMelody(Melody.Program3Selected);
						break;
					case 4:
						PlayMelody(Melody.Program4Selected);
						break;
				}
			}
		}

		private void IndicateVisualPatternWhenProgramSelected(Program program)
		{
			// Same mapping as the melody, except that numbers 1 to 5 have a pattern.
			if (program.ProgramType == ProgramType.PlusStreaming || program.ProgramType == ProgramType.Streaming)
			{
				IndicatePattern(VisualIndication.ProgramStreamingSelected);
			}
			else
			{
				switch (program.ProgramNumber)
				{
					case 1:
						IndicatePattern(VisualIndication.Program1Selected);
						break;
					case 2:
						IndicatePattern(VisualIndication.Program2Selected);
						break;
					case 3:
						IndicatePattern(VisualIndication.Program3Selected);
						break;
					case 4:
						IndicatePattern(VisualIndication.Program4Selected);
						break;
					case 5:
						IndicatePattern(VisualIndication.Program5Selected);
						break;
				}
			}
		}

		private void HandleRssiUpdated(object sender, RSSIUpdatedEventArgs e)
		{
			messenger.Publish(new DeviceUpdateMessage(this) { Status = DeviceUpdateState.RssiChange, Side = Side });
		}

		/// <summary>
		/// Instrument levels are 19 units per app step, rounded half away from zero: raw 57 gives
		/// 3, raw 66 (3.47) gives 3, raw 67 (3.53) gives 4.
		/// </summary>
		private static int TranslateFromSoundProcessorLevel(int level)
		{
			return (int)Math.Round(level / 19d, 0, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// The reverse step; integer inputs make the rounding a no-op: 3 gives 57, 0 gives 0.
		/// </summary>
		private static int TranslateToSoundProcessorLevel(int level)
		{
			return (int)Math.Round(level * 19d, 0, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Convert.ToSByte throws OverflowException when the scaled value leaves -128..127; inputs
		/// from -32 to 31 fit, while 32 gives 128 and throws.
		/// </summary>
		private static sbyte TranslateToGainLevel(int value)
		{
			return Convert.ToSByte(value * GAIN_RESOLUTION_COEFFICIENT);
		}

		private static int TranslateFromGainLevel(int gainLevel)
		{
			return gainLevel / GAIN_RESOLUTION_COEFFICIENT;
		}

		/// <summary>
		/// Only the nine listed frequencies map to a selector; any other value throws.
		/// </summary>
		private static GainInfo.CrossoverFrequencySelectorType GetCrossoverFrequencyType(int frequency)
		{
			switch (frequency)
			{
				case 250:
					return GainInfo.CrossoverFrequencySelectorType.Crossover250Hz;
				case 500:
					return GainInfo.CrossoverFrequencySelectorType.Crossover500Hz;
				case 750:
					return GainInfo.CrossoverFrequencySelectorType.Crossover750Hz;
				case 1000:
					return GainInfo.CrossoverFrequencySelectorType.Crossover1000Hz;
				case 1500:
					return GainInfo.CrossoverFrequencySelectorType.Crossover1500Hz;
				case 2000:
					return GainInfo.CrossoverFrequencySelectorType.Crossover2000Hz;
				case 3000:
					return GainInfo.CrossoverFrequencySelectorType.Crossover3000Hz;
				case 4000:
					return GainInfo.CrossoverFrequencySelectorType.Crossover4000Hz;
				case 6000:
					return GainInfo.CrossoverFrequencySelectorType.Crossover6000Hz;
				default:
					throw new ArgumentOutOfRangeException($"Frequency {frequency} is not supported");
			}
		}

		/// <summary>
		/// Publishes an Information log message tagged with this side and the fixed category,
		/// carrying the property name and new value.
		/// </summary>
		private void LogPropertyChange(string propertyName, string propertyValue)
		{
			messenger.Publish(new LoggingStatusMessage(this, LoggingType.Information, Side, CONNECTION_DEVICE_LOGGING_CATEGORY, new Dictionary<string, string>()
			{
				{ $"Property changed:", $"For side: {Side} - Name: {propertyName} - Value: {propertyValue}" },
				{ "Where", $"ConnectionDevice" }
			}));
		}

		/// <summary>
		/// Must run while Available: each property returns its cached field when unavailable, so
		/// calling this then would copy the caches onto themselves.
		/// </summary>
		private void CacheValuesOnConnect()
		{
			modelCachedValue = Model;
			productModelCachedValue = ProductModel;
			deviceTypeCachedValue = DeviceType;
			lastFittedIdCachedValue = LastFittedID;
			serialNumberCachedValue = SerialNumber;
			firmwareRevisionCachedValue = FirmwareRevision;
			firmwareVersionCachedValue = FirmwareVersion;
		}

		#region SoundProcessor Cache to field variables
		/// <summary>
		/// Fallbacks returned by the device-info getters while unavailable; set to placeholders in
		/// the constructor and refreshed on each connect.
		/// </summary>
		private string modelCachedValue;
		private ProductModel productModelCachedValue;
		private DeviceType deviceTypeCachedValue;
		private string lastFittedIdCachedValue;
		private string serialNumberCachedValue;
		private string firmwareRevisionCachedValue;
		private string firmwareVersionCachedValue;
		#endregion
	}
}
