/*
 * Keeps the map state for showing where the left and right devices were last seen. It reads the
 * stored last-seen coordinates from settings. A side is shown only when its device is not
 * available and its coordinates are not near zero. From that it sets the map center, the span and
 * the pin list, and with no side to show it centers on the phone's current location instead. The
 * constructor runs this refresh once and subscribes to connection status messages, re-running it
 * when the status becomes Idle or Disconnected. Clear drops that subscription.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MvvmCross;
using MvvmCross.ViewModels;
using SmartApp.Core;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Connection;
using MvvmCross.Plugin.Messenger;

namespace SmartApp.ViewModel.InApp.LocateDevice
{
    public class LocateDeviceMapViewModel : ViewModelBase
    {
        /// <summary>
        /// Pin list behind SPlocations. Every refresh empties and refills this one instance instead
        /// of replacing it, so bound views keep the same collection.
        /// </summary>
        private readonly ObservableCollection<Location> locations;
        private ISettingsService settingsService;
        private IConnectionService connectionService;
        /// <summary>
        /// Held so Clear can unsubscribe; set to null once that is done.
        /// </summary>
        private MvxSubscriptionToken connectionStatusToken;

        private bool showLeft;
        private bool showRight;
        private double lastSeenLeftAtLatitude;
        private double lastSeenLeftAtLongitude;
        private double lastSeenRightAtLatitude;
        private double lastSeenRightAtLongitude;
        /// <summary>
        /// Last status handled by OnConnectionStatusChanged. It starts at the enum's default value,
        /// so a first message carrying that value is ignored.
        /// </summary>
        private ConnectionProgressStatus previousConnectionStatus;
        private double mapSpanLongitude;
        private double mapSpanLatitude;
        private double mapCenterLongitude;
        private double mapCenterLatitude;
        private IDeviceSettings deviceSettings;

        public LocateDeviceMapViewModel()
        {
            this.locations = new ObservableCollection<Location>();

            // Not awaited, so on iOS the constructor can return before the location request
            // finishes and the first map values arrive later.
            this.UpdateMapsIfNeeded();

            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The handler runs on the main thread, so the property changes it triggers reach bound
            // views there.
            this.connectionStatusToken = messenger.SubscribeOnMainThread<ConnectStatusMessage>(this.OnConnectionStatusChanged);
        }

        public override void Clear()
        {
            // Unsubscribe
            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token is nulled after unsubscribing, so a second call to Clear does nothing.
            if (this.connectionStatusToken != null)
            {
                messenger.Unsubscribe<ConnectStatusMessage>(this.connectionStatusToken);
                this.connectionStatusToken = null;
            }
        }

        /// <summary>
        /// Rebuilds the map state from scratch on each call and resolves the services again each
        /// time. The result depends on the two Show flags: neither, both, or just one of them.
        /// </summary>
        public async Task UpdateMapsIfNeeded()
        {
            this.settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            this.deviceSettings = Mvx.IoCProvider.Resolve<IDeviceSettings>();

            this.LastSeenLeftAtLatitude = this.settingsService.LastSeenLeftAtLatitude;
            this.LastSeenLeftAtLongitude = this.settingsService.LastSeenLeftAtLongitude;
            this.LastSeenRightAtLatitude = this.settingsService.LastSeenRightAtLatitude;
            this.LastSeenRightAtLongitude = this.settingsService.LastSeenRightAtLongitude;

            // Each side needs its device to be not available and both stored coordinates above
            // 0.0001 in magnitude. For example, a stored latitude of 0.00005 hides the side even
            // when its longitude is valid.
            if (!this.connectionService.Devices[Side.Left].Available && Math.Abs(this.LastSeenLeftAtLatitude) > 0.0001 && Math.Abs(this.LastSeenLeftAtLongitude) > 0.0001)
            {
                this.ShowLeft = true;
            }
            else
            {
                this.ShowLeft = false;
            }

            if (!this.connectionService.Devices[Side.Right].Available && Math.Abs(this.LastSeenRightAtLatitude) > 0.0001 && Math.Abs(this.LastSeenRightAtLongitude) > 0.0001)
            {
                this.ShowRight = true;
            }
            else
            {
                this.ShowRight = false;
            }

            // No pins to show, so the map falls back to the phone's location with a fixed span of
            // 0.3 on each axis.
            if (!this.showLeft && !this.showRight)
            {
                var locationService = Mvx.IoCProvider.Resolve<ILocationManagerService>();
                if (this.deviceSettings.Platform == PlatformType.iOS)
                {
                    // Only on iOS is a fresh location requested before CurrentLatitude and
                    // CurrentLongitude are read. Other platforms read whatever the service already
                    // holds.
                    await locationService.RequestCurrentLocation();
                }
                this.MapCenterLatitude = locationService.CurrentLatitude;
                this.MapCenterLongitude = locationService.CurrentLongitude;
                this.MapSpanLongitude = 0.3;
                this.MapSpanLatitude = 0.3;
                this.locations.Clear();
            }

            this.locations.Clear();

            if (this.showLeft && this.showRight)
            {
                // With both sides shown, the span is the larger of the two coordinate differences,
                // applied to both axes. For example, left (47.0, 8.0) and right (47.2, 8.1) give
                // differences 0.2 and 0.1, so both spans become 0.2. Identical positions give a
                // span of 0.
                this.MapSpanLatitude = Math.Abs(this.lastSeenRightAtLatitude - this.lastSeenLeftAtLatitude);
                this.MapSpanLongitude = Math.Abs(this.lastSeenRightAtLongitude - this.lastSeenLeftAtLongitude);

                if (this.MapSpanLatitude > this.MapSpanLongitude)
                {
                    this.MapSpanLongitude = this.MapSpanLatitude;
                }
                else
                {
                    this.MapSpanLatitude = this.MapSpanLongitude;
                }

                // The center is the midpoint of the two pins, so the example above gives (47.1,
                // 8.05).
                this.MapCenterLatitude = this.lastSeenLeftAtLatitude + ((this.lastSeenRightAtLatitude - this.lastSeenLeftAtLatitude) * 0.5f);
                this.MapCenterLongitude = this.lastSeenLeftAtLongitude + ((this.lastSeenRightAtLongitude - this.lastSeenLeftAtLongitude) * 0.5f);
                this.locations.Add(new Location(this.LeftSoundProcessor, this.LastSeenLeftAtLatitude, this.LastSeenLeftAtLongitude, Location.RadiusFixed));
                this.locations.Add(new Location(this.RightSoundProcessor, this.LastSeenRightAtLatitude, this.LastSeenRightAtLongitude, Location.RadiusFixed));
                // Returns here, so the SPlocations notification at the end is raised only on the
                // other paths. The collection's own change events still report the added pins.
                return;
            }
            else
            {
                if (this.showLeft)
                {
                    this.MapCenterLatitude = this.lastSeenLeftAtLatitude;
                    this.MapCenterLongitude = this.lastSeenLeftAtLongitude;
                    this.MapSpanLongitude = 0.3;
                    this.MapSpanLatitude = 0.3;
                    this.locations.Add(new Location(this.LeftSoundProcessor, this.LastSeenLeftAtLatitude, this.LastSeenLeftAtLongitude, Location.RadiusFixed));
                }
                // At most one of these two branches runs, because the case where both are true
                // returned above. Each centers on its own pin with a fixed span of 0.3.
                if (this.showRight)
                {
                    this.MapCenterLatitude = this.lastSeenRightAtLatitude;
                    this.MapCenterLongitude = this.lastSeenRightAtLongitude;
                    this.MapSpanLongitude = 0.3;
                    this.MapSpanLatitude = 0.3;
                    this.locations.Add(new Location(this.RightSoundProcessor, this.LastSeenRightAtLatitude, this.LastSeenRightAtLongitude, Location.RadiusFixed));
                }
            }

            // Reached only on the no-pin and single-pin paths.
            await this.RaisePropertyChanged(() => this.SPlocations);
        }

        /// <summary>
        /// This setter and the ones below raise a change notification on every assignment, even
        /// when the value is the same.
        /// </summary>
        public double MapSpanLongitude
        {
            get => this.mapSpanLongitude;
            set
            {
                this.mapSpanLongitude = value;
                this.RaisePropertyChanged(() => this.MapSpanLongitude);
            }
        }

        public double MapSpanLatitude
        {
            get => this.mapSpanLatitude;
            set
            {
                this.mapSpanLatitude = value;
                this.RaisePropertyChanged(() => this.MapSpanLatitude);
            }
        }

        public double MapCenterLongitude
        {
            get => this.mapCenterLongitude;
            set
            {
                this.mapCenterLongitude = value;
                this.RaisePropertyChanged(() => this.MapCenterLongitude);
            }
        }

        public double MapCenterLatitude
        {
            get => this.mapCenterLatitude;
            set
            {
                this.mapCenterLatitude = value;
                this.RaisePropertyChanged(() => this.MapCenterLatitude);
            }
        }

        public bool ShowLeft
        {
            get => this.showLeft;
            set
            {
                this.showLeft = value;
                this.RaisePropertyChanged(() => this.ShowLeft);
            }
        }

        public bool ShowRight
        {
            get => this.showRight;
            set
            {
                this.showRight = value;
                this.RaisePropertyChanged(() => this.ShowRight);
            }
        }

        public double LastSeenLeftAtLatitude
        {
            get => this.lastSeenLeftAtLatitude;
            set
            {
                this.lastSeenLeftAtLatitude = value;
                this.RaisePropertyChanged(() => this.LastSeenLeftAtLatitude);
            }
        }

        public double LastSeenLeftAtLongitude
        {
            get => this.lastSeenLeftAtLongitude;
            set
            {
                this.lastSeenLeftAtLongitude = value;
                this.RaisePropertyChanged(() => this.LastSeenLeftAtLongitude);
            }
        }

        public double LastSeenRightAtLatitude
        {
            get => this.lastSeenRightAtLatitude;
            set
            {
                this.lastSeenRightAtLatitude = value;
                this.RaisePropertyChanged(() => this.LastSeenRightAtLatitude);
            }
        }

        public double LastSeenRightAtLongitude
        {
            get => this.lastSeenRightAtLongitude;
            set
            {
                this.lastSeenRightAtLongitude = value;
                this.RaisePropertyChanged(() => this.LastSeenRightAtLongitude);
            }
        }

        public string MapViewTitle => this.TextSource.GetText("GUI.LocateDevice.MostRecentLocation");

        /// <summary>
        /// Returns the same ObservableCollection instance, so views see the clears and additions
        /// directly.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Location> SPlocations => this.locations;

        /// <summary>
        /// Used as the label of the left pin's Location; the right label below is used the same
        /// way.
        /// </summary>
        public string LeftSoundProcessor => this.TextSource.GetText("GUI.Soundprocessor.Left");

        public string RightSoundProcessor => this.TextSource.GetText("GUI.Soundprocessor.Right");

        /// <summary>
        /// Refreshes only when the status differs from the last one, and only for Idle or
        /// Disconnected. Other statuses are still recorded, so a later return to Idle or
        /// Disconnected counts as a change.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectStatusMessage message)
        {
            if (message.Status != this.previousConnectionStatus)
            {
                this.previousConnectionStatus = message.Status;
                if (message.Status == ConnectionProgressStatus.Idle)
                {
                    // Not awaited; the refresh goes on after this handler returns.
                    this.UpdateMapsIfNeeded();
                }

                if (message.Status == ConnectionProgressStatus.Disconnected)
                {
                    this.UpdateMapsIfNeeded();
                }
            }
        }
    }
}
