using System.ComponentModel;

namespace SmartApp.Core.Configuration
{
    /// <summary>
    /// How the hearing model's connection manager connects for this app: over Bluetooth LE, to the sound processors the
    /// app found and stored (not by scanning, nor from the phone's paired devices), staying connected in the background.
    /// </summary>
    public class ConnectionManagerConfiguration : Model.IConnectionManagerConfiguration
    {
        private bool disconnectWhenGoingToBackground;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool DisconnectWhenGoingToBackground
        {
            get => disconnectWhenGoingToBackground;
            set
            {
                if (disconnectWhenGoingToBackground != value)
                {
                    disconnectWhenGoingToBackground = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisconnectWhenGoingToBackground)));
                }
            }
        }

        public bool BLEConnectionEnabled => true;
        public bool UseScanForDiscovery => false;
        public bool UsePairedDevicesForDiscovery => false;
    }
}
