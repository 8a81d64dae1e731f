/*
 * Represents one row in a nearby-devices list that holds up to two detected items, one right and
 * one left, each wrapping an IDetectInfo. The row derives a display name, an icon resource name
 * for each side, and flags for a missing side. A side counts as missing when the opposite side
 * exists and carries a non-empty OtherId. Setting either wrapper raises change notifications for
 * every property so that bound views refresh all derived values.
 */
using MvvmCross.ViewModels;
using SmartApp.Core.Services.Connection;
using MvvmCross;

namespace SmartApp.ViewModel
{
    public class DetectedRow : ViewModelBase
    {
        private bool isSelected;
        private DetectedItemWrapper rightDetectedItemWrapper;
        private DetectedItemWrapper leftDetectedItemWrapper;

        public DetectedRow(DetectedItemWrapper rightItem, DetectedItemWrapper leftItem)
        {
            // Assigning through the properties means each assignment raises an all-properties
            // change notification.
            RightDetectedItemWrapper = rightItem;
            LeftDetectedItemWrapper = leftItem;
            IsSelected = false;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public string BackgroundLayout
        {
            get { return "@drawable/rounded_corners_bg"; }
        }

        public string PatientName
        {
            get
            {
                // Depending on whether its BilateralPairing is holding the right or left device
                // Update this text
                if (RightDetectedItemWrapper != null)
                {
                    return ClipHearingAidsText(RightDetectedItemWrapper.DetectInfo.DeviceName);
                }
                if (LeftDetectedItemWrapper != null)
                {
                    return ClipHearingAidsText(LeftDetectedItemWrapper.DetectInfo.DeviceName);
                }
                return "";
            }
        }

        public DetectedItemWrapper RightDetectedItemWrapper
        {
            get { return rightDetectedItemWrapper; }
            set
            {
                rightDetectedItemWrapper = value;
                this.RaiseAllPropertiesChanged();
            }
        }

        public DetectedItemWrapper LeftDetectedItemWrapper
        {
            get { return leftDetectedItemWrapper; }
            set
            {
                leftDetectedItemWrapper = value;
                this.RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// True whenever an icon name is produced, including the not-detected icon. False for an
        /// unrecognized model, because the icon lookup returns an empty string.
        /// </summary>
        public bool DisplayRightImage => RightImage != string.Empty;
        public bool DisplayLeftImage => LeftImage != string.Empty;

        public string RightImage
        {
            get
            {
                // Icon choice is made in this order. If the wrapper is present, the model icon is
                // used, which may be empty. Otherwise, if the opposite side reports a partner, the
                // not-detected icon is used. Otherwise the result is empty.
                if (rightDetectedItemWrapper != null)
                {
                    return GetIconFromSoundProcessorModel(rightDetectedItemWrapper.DetectInfo.Model);
                }
                else if (RightItemIsMissing)
                {
                    return GetItemMissingIconResourcePath();
                }
                return string.Empty;
            }
        }

        public string LeftImage
        {
            get
            {
                if (leftDetectedItemWrapper != null)
                {
                    return GetIconFromSoundProcessorModel(leftDetectedItemWrapper.DetectInfo.Model);
                }
                else if (LeftItemIsMissing)
                {
                    return GetItemMissingIconResourcePath();
                }
                return string.Empty;
            }
        }

        private static string GetIconFromSoundProcessorModel(string deviceModel)
        {
            // The device model string is mapped to a SoundProcessorModel through Core.Constants.
            // Only the four listed models yield an icon name, and any other result gives an empty
            // string.
            switch (Core.Constants.GetSoundProcessorModelFromDeviceModel(deviceModel))
            {
                case SoundProcessorModel.BAHA6:
                    return "sp_baha_6_wht";
                case SoundProcessorModel.BAHA5:
                    return "sp_baha_5_wht";
                case SoundProcessorModel.BAHA5Power:
                    return "sp_baha_5_power_wht";
                case SoundProcessorModel.BAHA5Superpower:
                    return "sp_baha_5_superpower_wht";
                default:
                    return "";
            }

        }

        public bool RightItemIsMissing
        {
            get
            {
                // Depends only on the left item. For example, a left item with a non-empty OtherId
                // and a null right wrapper makes RightImage return the not-detected icon. If a
                // right wrapper exists, RightImage shows its model icon even when this flag is
                // true.
                return LeftDetectedItemWrapper != null && !string.IsNullOrEmpty(LeftDetectedItemWrapper.DetectInfo.OtherId);
            }
        }
        public bool LeftItemIsMissing
        {
            get
            {
                return RightDetectedItemWrapper != null && !string.IsNullOrEmpty(RightDetectedItemWrapper.DetectInfo.OtherId);
            }
        }

        /// <summary>
        /// Removes the text "Hearing Aids" or "Hearing Aid" from the given text
        /// </summary>
        /// <param name="deviceName"></param>
        private string ClipHearingAidsText(string deviceName)
        {
            // The plural is removed first so that the singular replace does not leave a stray "s".
            // For example, "Left Hearing Aids" becomes "Left " and then "Left" after Trim.
            return deviceName.Replace("Hearing Aids", "").Replace("Hearing Aid", "").Trim();
        }

        private static string GetItemMissingIconResourcePath()
        {
            return "sp_not_detected_wht";
        }

        /// <summary>
        /// Wrap the IDetectInfo object to allow decoupled UI element checking
        /// </summary>
        public class DetectedItemWrapper
        {
            /// <summary>
            /// Holds the detect info read-only. It is assigned once, here.
            /// </summary>
            public DetectedItemWrapper(IDetectInfo detectInfo)
            {
                DetectInfo = detectInfo;
            }

            public IDetectInfo DetectInfo { get; }
        }
    }
}
