/*
 * Drives a locate screen that shows how strongly each side's sound processor is received. On
 * construction it subscribes to device and connection messages on the main thread, reads which
 * sides are available, and starts RSSI reading on them by setting ViewIsActive. Connection
 * messages keep the connected flags and the reading state in step with the devices, while RSSI
 * device updates feed the left and right levels. Clear must be called when the screen goes away:
 * it drops both subscriptions and stops reading.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using System;

namespace SmartApp.ViewModel.InApp.LocateDevice
{
    public class LocateDeviceLevelViewModel : ViewModelBase
    {
        #region Members
        /// <summary>
        /// Raw value stored for a side that is not connected; the level getters turn it into 100 -
        /// 100 = 0, the bottom of the displayed range.
        /// </summary>
        private const int RSSI_DISPLAY_VALUE_WHEN_SP_DISCONNECTED = 100;
        private const int RSSI_MAXIMUM_LEVEL_VALUE = 100;
        private const int RSSI_MINIMUM_LEVEL_VALUE = 0;

        private readonly IConnectionService connectionService;
        private readonly ISettingsService settingsService;

        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Tokens are kept so Clear can unsubscribe, and they are nulled afterwards so a second
        /// Clear does nothing.
        /// </summary>
        private MvxSubscriptionToken deviceUpdateToken;
        private MvxSubscriptionToken connectStatusToken;
        /// <summary>
        /// Cached availability per side, read by IsBilateral and UpdateRSSIDisplayValues and
        /// refreshed from the connection service when connect status messages arrive.
        /// </summary>
        private bool deviceLeftConnected;
        private bool deviceRightConnected;
        private int rssiLevelLeft;
        private int rssiLevelRight;
        private bool viewIsActive;
        #endregion

        #region Constructors
        public LocateDeviceLevelViewModel()
        {
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Both handlers are delivered on the main thread, so the property changes they raise
            // reach the bound view from the UI thread.
            deviceUpdateToken = messenger.SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdate);
            connectStatusToken = messenger.SubscribeOnMainThread<ConnectStatusMessage>(OnConnectStatusUpdate);

            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            deviceLeftConnected = connectionService.Devices[Side.Left].Available;
            deviceRightConnected = connectionService.Devices[Side.Right].Available;
            // Setting the property rather than the field starts RSSI reading on each available
            // side; with neither side available it takes the stop path instead, which also touches
            // only available sides.
            ViewIsActive = deviceLeftConnected || deviceRightConnected;
            // Seeds the levels: a connected side gets its current Rssi, and a disconnected side
            // gets the disconnected value, which displays as 0.
            UpdateRSSIDisplayValues();
        }
        #endregion

        /// <summary>
        /// Run this when the view is torn down; it unsubscribes both handlers and, through
        /// ViewIsActive, stops RSSI reading on the available sides.
        /// </summary>
        public override void Clear()
        {
            if (deviceUpdateToken != null)
            {
                messenger.Unsubscribe<DeviceUpdateMessage>(deviceUpdateToken);
                deviceUpdateToken = null;
            }

            if (connectStatusToken != null)
            {
                messenger.Unsubscribe<ConnectStatusMessage>(connectStatusToken);
                connectStatusToken = null;
            }
            ViewIsActive = false;
        }

        public bool ViewIsActive
        {
            get => viewIsActive;
            // The setter raises no change notification and only switches reading on or off, so
            // assigning true twice calls the start path twice.
            set
            {
                viewIsActive = value;
                if (viewIsActive)
                {
                    StartReadingRssiLevel();
                }
                else
                {
                    StopReadingRssiLevel();
                }
            }
        }

        /// <summary>
        /// Uses the plural title only when serials are stored for both sides, whether or not they
        /// are connected.
        /// </summary>
        public string TitleText => DeviceLeftShow && DeviceRightShow
                    ? TextSource.GetText("LocateDevice.Level.MySoundprocessors")
                    : TextSource.GetText("LocateDevice.Level.MySoundprocessor");

        public string GettingFartherAwayText => TextSource.GetText("GUI.LocateDevice.FartherAway");
        public string GettingCloserText => TextSource.GetText("GUI.LocateDevice.Closer");

        /// <summary>
        /// A side is shown when a serial number is stored for it, independent of its connection
        /// state.
        /// </summary>
        public bool DeviceLeftShow => !string.IsNullOrEmpty(settingsService.SerialLeftSide);
        public bool DeviceLeftConnected
        {
            get => deviceLeftConnected;
            set
            {
                deviceLeftConnected = value;
                RaisePropertyChanged(() => DeviceLeftConnected);
                // IsBilateral depends on both flags, so it is re-announced whenever either one
                // changes.
                RaisePropertyChanged(() => IsBilateral);
            }
        }

        public bool DeviceRightShow => !string.IsNullOrEmpty(settingsService.SerialRightSide);
        public bool DeviceRightConnected
        {
            get => deviceRightConnected;
            set
            {
                deviceRightConnected = value;
                RaisePropertyChanged(() => DeviceRightConnected);
                RaisePropertyChanged(() => IsBilateral);
            }
        }

        public bool IsBilateral => deviceLeftConnected && deviceRightConnected;

        public int RssiLevelLeft
        {
            // The field holds the raw RSSI and the getter returns 100 minus its absolute value, so
            // -60 shows as 40. An RSSI of -110 would give -10, below RssiLevelMinimumValue.
            get => RSSI_MAXIMUM_LEVEL_VALUE - Math.Abs(rssiLevelLeft);
            set
            {
                rssiLevelLeft = value;
                RaisePropertyChanged(() => RssiLevelLeft);
            }
        }

        public int RssiLevelRight
        {
            // Same mapping as the left side: 100 minus the absolute raw value.
            get => RSSI_MAXIMUM_LEVEL_VALUE - Math.Abs(rssiLevelRight);
            set
            {
                rssiLevelRight = value;
                RaisePropertyChanged(() => RssiLevelRight);
            }
        }

        /// <summary>
        /// Bounds for the level bar, matching what the getters produce for raw values between -100
        /// and 100.
        /// </summary>
        public int RssiLevelMaximumValue => RSSI_MAXIMUM_LEVEL_VALUE;
        public int RssiLevelMinimumValue => RSSI_MINIMUM_LEVEL_VALUE;

        #region Private methods
        private void StartReadingRssiLevel()
        {
            // Only sides the connection service reports as available are started; the others are
            // skipped.
            foreach (Side side in new[] { Side.Left, Side.Right })
            {
                if (connectionService.Devices[side].Available)
                {
                    connectionService.Devices[side].StartReadingRssiLevel();
                }
            }
        }

        private void StopReadingRssiLevel()
        {
            // Mirrors StartReadingRssiLevel, so an unavailable side is not told to stop here.
            foreach (Side side in new[] { Side.Left, Side.Right })
            {
                if (connectionService.Devices[side].Available)
                {
                    connectionService.Devices[side].StopReadingRssiLevel();
                }
            }
        }

        /// <summary>
        /// Connected updates that side's flag and starts reading if the view is active.
        /// DeviceNotFound and Disconnected update the flag, stop reading on that side and reset the
        /// displayed levels. DevicesConnecting re-reads both flags. Every status then re-announces
        /// the Show properties, so bindings re-read the stored serials.
        /// </summary>
        private void OnConnectStatusUpdate(ConnectStatusMessage message)
        {
            if (message.Status == ConnectionProgressStatus.Connected)
            {
                if (message.Side == Side.Left)
                {
                    DeviceLeftConnected = connectionService.Devices[message.Side].Available;
                }
                if (message.Side == Side.Right)
                {
                    DeviceRightConnected = connectionService.Devices[message.Side].Available;
                }

                // Reading is started only while the view is active, so a device that connects
                // after Clear is not polled.
                if (ViewIsActive && connectionService.Devices[message.Side].Available)
                {
                    connectionService.Devices[message.Side].StartReadingRssiLevel();
                }
            }
            if (message.Status == ConnectionProgressStatus.DeviceNotFound || message.Status == ConnectionProgressStatus.Disconnected)
            {
                if (message.Side == Side.Left)
                {
                    DeviceLeftConnected = connectionService.Devices[message.Side].Available;
                    // Stop is sent here whether or not the device is available, unlike in
                    // StopReadingRssiLevel.
                    connectionService.Devices[message.Side].StopReadingRssiLevel();
                }
                if (message.Side == Side.Right)
                {
                    DeviceRightConnected = connectionService.Devices[message.Side].Available;
                    connectionService.Devices[message.Side].StopReadingRssiLevel();
                }
                // This refresh makes a lost side fall back to the disconnected value, displayed as
                // 0, instead of keeping its last reading.
                UpdateRSSIDisplayValues();
            }
            else if (message.Status == ConnectionProgressStatus.DevicesConnecting)
            {
                // Both sides are re-read here, not only message.Side.
                DeviceLeftConnected = connectionService.Devices[Side.Left].Available;
                DeviceRightConnected = connectionService.Devices[Side.Right].Available;
            }
            RaisePropertyChanged(() => DeviceRightShow);
            RaisePropertyChanged(() => DeviceLeftShow);
        }

        private void OnDeviceUpdate(DeviceUpdateMessage message)
        {
            if (message.Status == DeviceUpdateState.Rssi)
            {
                // The sender's side decides which level changes; a side other than Left or Right
                // changes nothing.
                var connectionDevice = (IConnectionDevice)message.Sender;
                if (connectionDevice.Side == Side.Left)
                {
                    RssiLevelLeft = connectionDevice.Rssi;
                }
                if (connectionDevice.Side == Side.Right)
                {
                    RssiLevelRight = connectionDevice.Rssi;
                }
            }
        }

        /// <summary>
        /// Reads the live Rssi only for sides flagged as connected. For example, a connected left
        /// side at -45 and a disconnected right side display 55 and 0.
        /// </summary>
        private void UpdateRSSIDisplayValues()
        {
            RssiLevelLeft = deviceLeftConnected
                ? connectionService.Devices[Side.Left].Rssi
                : RSSI_DISPLAY_VALUE_WHEN_SP_DISCONNECTED;

            RssiLevelRight = deviceRightConnected
                ? connectionService.Devices[Side.Right].Rssi
                : RSSI_DISPLAY_VALUE_WHEN_SP_DISCONNECTED;
        }
        #endregion
    }
}
