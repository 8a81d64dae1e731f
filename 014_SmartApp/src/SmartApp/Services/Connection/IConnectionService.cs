using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Model;
using CyveZo.App.Model.Managers;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Events;
using SmartApp.Core.Services.Programs;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Service to wrap the API for connection management in the ipad app.
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Occurs when state changes for no sound processors found.
        /// </summary>
        event EventHandler NoSoundProcessorsDetected;

        /// <summary>
        /// Occurs if and when the repository synchronization is about to start.
        /// </summary>
        event EventHandler RepositorySynchronizationStarted;

        /// <summary>
        /// Occurs if and when the repository synchronization has completed.
        /// </summary>
        event EventHandler RepositorySynchronizationEnded;

        /// <summary>
        /// State changes for connection mode (single vs bilateral) has changed.
        /// </summary>
        event EventHandler ConnectionModeChanged;

        /// <summary>
        /// User input required to complete BT pairing.
        /// </summary>
        event EventHandler TrustedBondRequired;

        event EventHandler BluetoothStateChanged;

        event EventHandler<SoundProcessorStateChangedEventArgs> SoundProcessorStateChanged;

        event EventHandler ActiveProgramChanging;

        event EventHandler<ProgramChangedEventArgs> ActiveProgramChanged;

        event EventHandler MixInModeChanged;

        event EventHandler<DiscoveryAttemptEventArgs> DiscoveryAttemptTriggered;

        event EventHandler DiscoveryAttemptFailedOrTimedOut;

        /// <summary>
        /// @data_structure
        /// All connected sound processor devices.
        /// </summary>
        /// <value>The connection devices dictionary.</value>
        Dictionary<Side, IConnectionDevice> Devices { get; }

        /// <summary>
        /// Gets the connection mode.
        /// </summary>
        /// <value>The connection mode.</value>
        ConnectionMode ConnectionMode { get; }

        /// <summary>
        /// Gets the current connection status.
        /// </summary>
        /// <value>The current connection status.</value>
        ConnectionProgressStatus CurrentConnectionStatus { get; }

        /// <summary>
        /// Gets the current connection status left.
        /// </summary>
        /// <value>The current connection status left.</value>
        ConnectionProgressStatus CurrentConnectionStatusLeft { get; }

        /// <summary>
        /// Gets the current connection status right.
        /// </summary>
        /// <value>The current connection status right.</value>
        ConnectionProgressStatus CurrentConnectionStatusRight { get; }

        /// <summary>
        /// Gets a value indicating if at least one sound processor has been configured,
        /// and we haft've been able to read sound processor data out.
        /// </summary>
        /// <value><c>true</c> if sound processors configured previously; otherwise, <c>false</c>.</value>
        bool SoundProcessorsConfiguredPreviously { get; }

        /// <summary>
        /// Gets a value indicating whether live listen mode is on.
        /// </summary>
        /// <value><c>true</c> if live listen mode is on; otherwise, <c>false</c>.</value>
        bool LiveListenModeIsOn { get; }

        /// <summary>
        /// Gets a value indicating whether sound processors should be paired before detection.
        /// </summary>
        /// <value><c>true</c> if sound processors should be paired before detection; otherwise, <c>false</c>.</value>
        bool SoundProcessorsShouldBePairedBeforeDetect { get; }

        /// <summary>
        /// Gets a value indicating whether the bluetooth state is enabled.
        /// </summary>
        /// <value><c>true</c> if bluetooth state is enabled; otherwise, <c>false</c>.</value>
        bool IsBluetoothEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has arranged sound processors.
        /// </summary>
        /// <value><c>true</c> if this instance has arranged sound processors; otherwise, <c>false</c>.</value>
        bool HasArrangedSoundProcessors { get; }

        /// <summary>
        /// Gets a value indicating whether LastFittingId is different from HiId.
        /// </summary>
        /// <value><c>true</c> if IsAnySoundProcessorFittedRemotely; otherwise, <c>false</c>.</value>
        bool IsAnySoundProcessorFittedRemotely { get; }

        bool IsSoundProcessorDemo { get; }

        /// <summary>
        /// Gets a value indicating whether the configuration is bilateral.
        /// </summary>
        /// <value><c>true</c> if configuration is bilateral; otherwise, <c>false</c>.</value>
        bool ConfigurationIsBilateral { get; }

        /// <summary>
        /// Change the active program on a sound processor.
        /// </summary>
        /// <param name="programId">Program index.</param>
        void ChangeProgram(string programId);

        /// <summary>
        /// Play standard melody on a sound processor.
        /// </summary>
        /// <param name="melody">Melody.</param>
        Task PlayMelody(Melody melody);

        /// <summary>
        /// Indicate a pattern on a sound processor.
        /// </summary>
        /// <param name="visualIndication">Visual indication.</param>
        Task IndicatePattern(VisualIndication visualIndication);

        /// <summary>
        /// Connect to a previously detected sound processor.
        /// </summary>
        /// <param name="leftDetectInfo">Left sound processor's detection info.</param>
        /// <param name="rightDetectInfo">Right sound processor's detection info.</param>
        void Connect(IDetectInfo leftDetectInfo, IDetectInfo rightDetectInfo);

        /// <summary>
        /// Connect to a previously detected sound processor using connect info from cache.
        /// </summary>
        Task RetryConnectUsingCachedDetectInfo();

        /// <summary>
        /// Connects to sound processors
        /// </summary>
        /// <param name="useCachedSpInfoForFasterConnection"> Used when re-connecting for more speedy connections. </param>
        Task Connect(bool useCachedSpInfoForFasterConnection = true);

        /// <summary>
        /// Disconnect all sound processors.
        /// </summary>
        /// <param name="doSuspendSoundProcessorDiscovery">
        /// If true, disconnect action will also suspend sound processor discovery (default value).
        /// If false, disconnect action will not change anything regarding sound processor discovery state.
        /// </param>
        void Disconnect(bool doSuspendSoundProcessorDiscovery = true);

        /// <summary>
        /// Immediately stop connect process if it is running.
        /// </summary>
        void StopConnect();

        /// <summary>
        /// Set demo mode
        /// </summary>
        /// <param name="enabled">Whether to enable demo mode</param>
        void SetDemoMode(bool enabled);

        /// <summary>
        /// Gets a value indicating whether this instance has previously paired sound processors.
        /// </summary>
        /// <returns><c>true</c> if this instance has paired sound processors; otherwise, <c>false</c>.</returns>
        bool HasPairedSoundProcessors();

        /// <summary>
        /// Resets the all sound processor settings and data.
        /// </summary>
        Task ResetAllSoundProcessorSettingsAndData();

        /// <summary>
        /// Resets the settings and data for the app and the sound processors.
        /// </summary>
        Task ResetAllAppSettingsAndData();

        /// <summary>
        /// Gets a value indicating if any SP is connected.
        /// </summary>
        /// <returns><c>true</c> if any sound processor is connected; otherwise, <c>false</c>.</returns>
        bool IsAnySoundProcessorConnected();

        /// <summary>
        /// Determines whether any sound processor is in live listen mode.
        /// </summary>
        /// <returns><c>true</c> if any sound processor is in live listen mode; otherwise, <c>false</c>.</returns>
        bool IsAnySoundProcessorInLiveListenMode();

        /// <summary>
        /// Determines whether new firmware exists for the very sound processor on the specified side.
        /// </summary>
        /// <returns><c>true</c> if a new firmware is existing; otherwise, <c>false</c>.</returns>
        /// <param name="side">Side.</param>
        bool IsFirmwareUpdateAvailable(Side side);

        /// <summary>
        /// If bluetooth state is off, show message box advising to turn on.
        /// </summary>
        void NotifyIfBluetoothOff();

        /// <summary>
        /// Notifies the if searching.
        /// </summary>
        void NotifyIfSearching();

        void CreateAddAndActivateNewUserDefinedProgram(Program basedOnProgram, string defaultIconPath, Locations.Location location, string programName);
        void HandleLocationChangeAsync(string locationChangedId);

        /// <summary>
        /// Gets the master side. If one of sp is in live listen mode, the master side is the side that is in live listen mode.
        /// Else, the master side is left.
        /// </summary>
        /// <returns>The master side.</returns>
        Side GetMasterSide();

        /// <summary>
        /// Determines whether any sound processor are not connected or not bonded,
        /// or at least one is in a wireless connection.
        /// </summary>
        bool AnyConnectivityIssues();
        void InitializeBle(Func<IConnectionStateManager> connectionStateManagerResolver);
    }
}
