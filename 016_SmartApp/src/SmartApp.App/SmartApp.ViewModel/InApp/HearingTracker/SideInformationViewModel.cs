/*
 * Builds the information panel for one side's sound processor: its image placement, model, fitting
 * date, serial and version text, total uptime and a list of usage bars per program. The
 * constructor resolves services, binds to the device for the given side, subscribes to its
 * connection changes, and builds the usage list and the plus program list once. The usage list
 * combines the side's original programs with two streaming rows, all scaled against the largest
 * value. Per-device numbers come from the connected device and fall back to 0, or to stored
 * settings, when it is not available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Extensions;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;

namespace SmartApp.ViewModel.InApp.HearingTracker
{
    public class SideInformationViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown instead of the regulatory firmware version while in demo mode.
        /// </summary>
        private const string NOT_AVAILABLE = "NA";
        /// <summary>
        /// Icon indices passed to IconHelper for the two streaming rows appended to the program
        /// usage list.
        /// </summary>
        private const int WIRELESS_STREAMING_ICON_NUMBER = 100;
        private const int IPHONE_AND_PHONECLIP_STREAMING_NUMBER = 6;
        private List<ProgramListItem> programs = new List<ProgramListItem>();
        private List<float> diagramData = new List<float>();
        private readonly ISettingsService settingsService;
        private readonly IProgramRepository programRepository;
        private readonly IConnectionDevice currentDevice;
        private readonly Side currentSide;
        private string expandPlusProgramId;

        public SideInformationViewModel(Side side)
        {
            programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            currentSide = side;
            var connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            currentDevice = connectionService.Devices[side];
            // Only DeviceType and Model are refreshed on a connection change; the usage lists are
            // built here once and are not rebuilt.
            currentDevice.ConnectionChanged += HandleConnectionChanged;
            LoadProgramListAndUsages();
            // Plus programs are taken from every program in the repository without filtering by
            // side, and each item gets a reference back to this view model.
            PlusPrograms = programRepository.Programs.Where(x => x.ProgramType == ProgramType.AcousticPlus || x.ProgramType == ProgramType.ConnectivityPlus).Select((x) =>
            {
                return new PlusProgramItem(x, this);
            }).ToList();
            expandPlusProgramId = string.Empty;
        }

        #region Properties
        #region Text
        public string ImageSource
        {
            get
            {
                if (currentSide == Side.Left)
                {
                    return "left_side.png";
                }
                else if (currentSide == Side.Right)
                {
                    return "right_side.png";
                }

                return string.Empty;
            }
        }

        public LayoutOptions ImageSourcePosition
        {
            get
            {
                if (currentSide == Side.Left)
                {
                    return LayoutOptions.Start;
                }
                else if (currentSide == Side.Right)
                {
                    return LayoutOptions.End;
                }

                return LayoutOptions.Center;
            }
        }

        /// <summary>
        /// Returned as strings for binding; any side other than Left or Right yields an empty
        /// string.
        /// </summary>
        public string ImageGridPosition
        {
            get
            {
                if (currentSide == Side.Left)
                {
                    return "0";
                }
                else if (currentSide == Side.Right)
                {
                    return "2";
                }

                return string.Empty;
            }
        }

        public string DeviceType
        {
            get
            {
                return currentDevice.DeviceType.ToDescription();
            }
        }

        public string FittingDate
        {
            get
            {
                // Demo mode shows today's date. Otherwise the fitting id stored for this side is
                // converted to a date and formatted with the invariant short date pattern (month,
                // day, four-digit year).
                if (settingsService.DemoMode)
                {
                    return DateTime.Now.ToString("d", CultureInfo.InvariantCulture);
                }

                var fittingId = currentSide == Side.Left ? settingsService.FittingIdLeftSide : settingsService.FittingIdRightSide;
                return DateTimeHelper.GetFittingDateForDeviceWithTodayOnError(fittingId).ToString("d", CultureInfo.InvariantCulture);
            }
        }

        public string SerialNumber
        {
            get
            {
                var hardwareRevision = currentDevice.HardwareRevision;
                // Outside the FONAKOR_X family the second line shows the regulatory version and
                // only the part of the hardware revision after its first underscore, so "AB_12"
                // gives "12". With no underscore, IndexOf returns -1 and the whole revision is
                // shown.
                if (currentDevice.Family != SoundProcessorFamily.FONAKOR_X)
                {
                    return $"{currentDevice.SerialNumber}\n{RegulatoryFwVersion} ({hardwareRevision.Substring(hardwareRevision.IndexOf('_') + 1)})";
                }
                else
                {
                    return $"{currentDevice.SerialNumber}\n{currentDevice.FirmwareRevision} ({hardwareRevision})";
                }
            }
        }

        public string Model
        {
            get
            {
                // While disconnected, the model saved in settings for this side is shown instead
                // of the live device value.
                if (!Connected)
                {
                    return settingsService.GetSoundProcessorModel(currentSide);
                }
                else
                {
                    return currentDevice.Model;
                }
            }
        }

        public string TotalUsageHours
        {
            get
            {
                // HoursFormatText is a localized composite format string filled with the rounded
                // total uptime, which is 0 while disconnected.
                return string.Format(HoursFormatText, GetTotalUptime(currentDevice));
            }
        }

        public bool Connected
        {
            get
            {
                return currentDevice.Available;
            }
        }

        /// <summary>
        /// The diagram data is linked to the Programs data (aka not the order defined here)
        /// </summary>
        public List<float> DiagramData
        {
            get
            {
                return diagramData;
            }
            set
            {
                diagramData = value;
            }
        }

        public List<ProgramListItem> Programs
        {
            get
            {
                return programs;
            }
        }

        public List<PlusProgramItem> PlusPrograms { get; private set; }

        public string ExpandPlusProgramId
        {
            get
            {
                return expandPlusProgramId;
            }
            set
            {
                expandPlusProgramId = value;
                RaisePropertyChanged(() => ExpandPlusProgramId);
            }
        }

        public string ModelText
        {
            get => TextSource.GetText("GUI.SystemInfo.Model");
        }

        public string LastFittingDateText
        {
            get => TextSource.GetText("GUI.SystemInfo.SoundProcessorLastFittingDate");
        }

        public string SerialNumberText
        {
            get => TextSource.GetText("GUI.SystemInfo.SoundProcessorSerialNumber");
        }

        public string TotalUsageText
        {
            get => TextSource.GetText("GUI.SystemInfo.SoundProcessorTotalUpTime");
        }

        public string ProgramsUsageText
        {
            get => TextSource.GetText("GUI.SystemInfo.SoundProcessorProgramUsage");
        }

        public string HoursFormatText
        {
            get => TextSource.GetText("GUI.SystemInfo.HourFormat");
        }
        #endregion
        #endregion

        #region Private Methods
        #region Program List and Program Usage
        /// <summary>
        /// Rebuilds both lists from the original programs assigned to this side or to both sides. A
        /// first pass finds the largest usage, and a second pass adds the scaled bars. Both lists
        /// are replaced with new instances rather than cleared.
        /// </summary>
        private void LoadProgramListAndUsages()
        {
            var side = currentSide == Side.Left ? ProgramSide.Left : ProgramSide.Right;
            var programList = programRepository.Programs.Where(x => x.ProgramType == ProgramType.OriginalProgram && (x.Side == side || x.Side == ProgramSide.Both)).ToList();
            diagramData = new List<float>();
            programs = new List<ProgramListItem>();
            // max starts at 1, so the scaling below never divides by zero and usages under one
            // hour are scaled against one hour instead of being stretched.
            var max = 1f;
            for (int i = 0; i < programList.Count; i++)
            {
                var usage = GetProgramUsageForSide(programList[i].ProgramNumber);
                if (usage > max)
                {
                    max = usage;
                }
            }
            // The streaming totals count toward max, so program rows and streaming rows share one
            // scale.
            var totalUptimeWireless = GetStreamingTotalUptime(currentDevice);
            if (totalUptimeWireless > max)
            {
                max = totalUptimeWireless;
            }
            var totalUptimeIphoneAndPhoneClip = GetPhoneStreamingTotalUptime(currentDevice);
            if (totalUptimeIphoneAndPhoneClip > max)
            {
                max = totalUptimeIphoneAndPhoneClip;
            }
            // Each bar length is 200 * usage / max, so the largest entry gets 200. For example,
            // usages 2.5 and 5.0 with 10.0 wireless and 0 phone streaming give max 10 and bars 50,
            // 100, 200 and 0. DiagramData receives only these program usages, not the two
            // streaming rows added after.
            for (int i = 0; i < programList.Count; i++)
            {
                var usage = GetProgramUsageForSide(programList[i].ProgramNumber);
                diagramData.Add(usage);
                programs.Add(new ProgramListItem(programList[i], i, usage, 200 * usage / max));
            }
            // Placeholder programs carrying only the side, a streaming icon and the Connectivity
            // type let the streaming totals appear as rows, each with index 0.
            var streaminIconProgram = new Program("", "", side, 0, IconHelper.GetIconPathForOriginalProgramIconIndex(WIRELESS_STREAMING_ICON_NUMBER), 0, 0, 0, "", false, ProgramType.Connectivity, null, 0, false, false, "", "");
            programs.Add(new ProgramListItem(streaminIconProgram, 0, totalUptimeWireless, 200 * totalUptimeWireless / max));
            var iphoneAndPhoneClipprogam = new Program("", "", side, 0, IconHelper.GetIconPathForOriginalProgramIconIndex(IPHONE_AND_PHONECLIP_STREAMING_NUMBER), 0, 0, 0, "", false, ProgramType.Connectivity, null, 0, false, false, "", "");
            programs.Add(new ProgramListItem(iphoneAndPhoneClipprogam, 0, totalUptimeIphoneAndPhoneClip, 200 * totalUptimeIphoneAndPhoneClip / max));
        }
        #endregion

        /// <summary>
        /// Each uptime helper returns 0 for a disconnected device and otherwise rounds the device
        /// value to one decimal place.
        /// </summary>
        private float GetTotalUptime(IConnectionDevice device)
        {
            if (!device.Available)
            {
                return 0;
            }

            return (float)Math.Round(device.TotalUpTime, 1);
        }

        private float GetStreamingTotalUptime(IConnectionDevice device)
        {
            if (!device.Available)
            {
                return 0;
            }

            return (float)Math.Round(device.TotalTimeInWirelessStreaming, 1);
        }

        private float GetPhoneStreamingTotalUptime(IConnectionDevice device)
        {
            if (!device.Available)
            {
                return 0;
            }

            return (float)Math.Round(device.TotalTimeInPhoneStreaming, 1);
        }

        private float GetProgramUsageForSide(int programNumber)
        {
            // Usage is 0 unless data logging exists and is valid and the device has an entry for
            // this program number.
            if ((currentDevice.SoundProcessorDataLogging?.IsValid ?? false) && currentDevice.UpTimePerProgram.ContainsKey(programNumber))
            {
                return (float)Math.Round(currentDevice.UpTimePerProgram[programNumber], 1);
            }
            else
            {
                return 0;
            }
        }
        #endregion

        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => DeviceType);
            RaisePropertyChanged(() => Model);
        }

        /// <summary>
        /// Outside demo mode the version is built from live device values by
        /// GetFwVersionToCdiOrFdiVersion.
        /// </summary>
        private string RegulatoryFwVersion
        {
            get
            {
                if (!settingsService.DemoMode)
                {
                    return GetFwVersionToCdiOrFdiVersion();
                }
                return NOT_AVAILABLE;
            }
        }

        /// <summary>
        /// Builds a three-part version. The first part is 6 for SoundProcessorX models and 0
        /// otherwise, followed by the first and second characters of the firmware value. For
        /// example, "42" on SoundProcessorX gives "6.4.2", and a single "7" on another model gives
        /// "0.0.7". Characters after the second are ignored.
        /// </summary>
        private string GetFwVersionToCdiOrFdiVersion()
        {
            var model = Constants.GetSoundProcessorModelFromDeviceModel(currentDevice.Model);
            var fwVersion = currentDevice.GetFWVersionToCDIOrFDIVersion.ToString();
            var cdiVersion = "0";
            var fdiVersion = "0";

            if(model == SoundProcessorModel.SoundProcessorX)
            {
                cdiVersion = "6";
            }

            string secondDigitOfRevision;
            if (fwVersion.Length > 1)
            {
                fdiVersion = fwVersion.Substring(0, 1);
                secondDigitOfRevision = fwVersion.Substring(1, 1);
            }
            else
            {
                secondDigitOfRevision = fwVersion;
            }

            return $"{cdiVersion}.{fdiVersion}.{secondDigitOfRevision}";
        }
    }
}
