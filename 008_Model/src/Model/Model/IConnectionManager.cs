/*
 * Defines the contract for finding and connecting hearing instruments. Discovery state with its
 * idle status, discovery progress and trusted bond phase are read-only properties that are also
 * reported through change events. Callers steer the manager by triggering or cancelling discovery
 * attempts, suspending and resuming discovery or the whole manager, resetting, forgetting the
 * system and disconnecting. GetHIPlatformBindingForHI links an instrument to its platform binding.
 * A second interface holds connection options and reports their changes through
 * INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using BLE;
using System.Threading.Tasks;
using CyveZo.App.HI;

namespace Model
{
    public interface IConnectionManager
    {
        ConnectionManagerDiscoverState DiscoverState { get; }
        ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; }
        double DiscoverProgress { get; }
        HearingSystemDescriptor HearingSystemDescriptor { get; }
        ConnectionManagerTrustedBondPhase TrustedBondPhase { get; }

        /// <summary>
        /// A settable delegate rather than an event, so assigning it replaces any handler assigned
        /// before.
        /// </summary>
        PasscodeRequired OnPasscodeRequired { get; set; }
        bool Enabled { get; set; }

        bool AnyHearingInstrumentsPairedAtOSLevel();
        Task DisableConnections();
        Task ResumeConnections();
        void SuspendDiscovery();
        void ResumeDiscovery();
        void SuspendConnectionManager();
        void ResumeConnectionManager(bool startPoll = true);
        Task Reset(bool descriptorState, bool discoverState);
        void ForgetSystem(bool force = false);
       
        event DiscoverStateChanged DiscoverStateChanged;
        event DiscoverProgressChanged DiscoverProgressChanged;
        event TrustedBondPhaseChanged TrustedBondPhaseChanged;
        event TrustedBondRequired TrustedBondRequired;
        event TrustedConnectionLost TrustedConnectionLost;
        event EventHandler<IBLEDevice> BleDeviceConnectionTimeoutEvent;
        event AuthenticationError AuthenticationError;
        event BLEDeviceError BLEDeviceError;

        
        void TriggerDiscoveryAttempt(bool retryIfNoPairedHIsFound = false, Guid? seededDeviceIdLeft = null, Guid? seededDeviceIdRight = null);
        void CancelDiscoveryAttempt();
        Task DisconnectAsync();
        
        IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument);

        void ClearTrustedBondInformation();
        TrustedBondInformation? GetTrustedBondInformation(Guid uuid);
    }





    /// <summary>
    /// Only DisconnectWhenGoingToBackground is settable; the other three flags are read-only
    /// through this interface.
    /// </summary>
    public interface IConnectionManagerConfiguration : INotifyPropertyChanged
    {
        bool DisconnectWhenGoingToBackground { get; set; }
        bool BLEConnectionEnabled { get; }
        bool UseScanForDiscovery { get; }
        bool UsePairedDevicesForDiscovery { get; }

    }
}
