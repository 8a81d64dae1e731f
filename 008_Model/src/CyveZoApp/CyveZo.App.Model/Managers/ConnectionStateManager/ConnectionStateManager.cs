/*
 * Decides when to drop and when to resume device connections, reacting to three event sources:
 * loss of a trusted connection, app activity or focus changes, and BLE radio state changes. The
 * constructor subscribes a handler to each source. The handlers funnel into two helpers. Connect
 * resumes discovery only when BLE is on, the entry flow is completed, and the app is active or
 * background disconnection is turned off. DisconectAsync disconnects when forced, or when the app
 * is inactive and configured to disconnect in the background. Two fields carry state between
 * events: _reconnectOnFocus records that a reconnect is owed once focus returns, and _lastBleState
 * filters out repeated BLE notifications.
 */
using System;
using System.Threading.Tasks;
using BLE;
using Common;
using Common.Logging;
using Model;
using Model.Helpers;
using Persistence;

namespace CyveZo.App.Model.Managers.ConnectionStateManager
{
    public class ConnectionStateManager : IConnectionStateManager
    {
        private bool _reconnectOnFocus;
        private BLEState _lastBleState;
        protected readonly IConnectionManager _connectionManager;
        protected readonly IAppStateManager _appStateManager;
        protected readonly IBLEManager _bleManager;
        protected readonly IPersistenceManager _persistenceManager;
        protected readonly IConnectionManagerConfiguration _configurationManager;

        protected readonly DelayedAction _delayedActionConnect = new DelayedAction();

        public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(30);

        public ConnectionStateManager(IConnectionManager connectionManager, IAppStateManager appStateManager, IBLEManager bleManager, IPersistenceManager persistenceManager, IConnectionManagerConfiguration configurationManager)
        {
            _connectionManager  = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _configurationManager = configurationManager ?? throw new ArgumentNullException( nameof(configurationManager));

            _reconnectOnFocus = false;
            _lastBleState = BLEState.Off;

            _connectionManager.TrustedConnectionLost += ConnectionManager_TrustedConnectionLost;
            _appStateManager.AppStateChanged += AppStateManager_AppStateChanged;
            _bleManager.OnStateChanged += BleManager_OnStateChanged;
        }

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConnectionStateManager>();
        
        /// <summary>
        /// The disconnect is forced whatever the app state. A reconnect follows only if the app
        /// currently has focus, and nothing here marks a reconnect as owed for later.
        /// </summary>
        private async void ConnectionManager_TrustedConnectionLost()
        {
            await DisconectAsync(true);
            if (_appStateManager.IsAppFocused)
            {
                await Connect();
            }
        }

        /// <summary>
        /// Activity changes are handled before focus changes. When the app becomes inactive the
        /// method returns early, so a focus change carried in the same event is ignored and no
        /// reconnect is marked as owed.
        /// </summary>
        private async void AppStateManager_AppStateChanged(object sender, AppStateChangedEventArgs e)
        {
            logger.Trace("AppStateManager_AppStateChanged = {0}",e.New.IsAppActive);
            if (e.IsAppActiveChanged)
            {
                if (!e.New.IsAppActive)
                {
                    await DisconectAsync(false);
                    return;
                }
                else
                {
                    await Connect();
                }
            }

            if (e.IsAppFocusedChanged)
            {
                if (!e.New.IsAppFocused)
                {
                    // Losing focus marks a reconnect as owed, so that regaining focus calls
                    // Connect; Connect then clears the flag.
                    _reconnectOnFocus = true;
                }
                else
                {
                    if (_reconnectOnFocus)
                    {
                        await Connect();
                    }
                }
            }
        }

        private async void BleManager_OnStateChanged(BLEState state)
        {
            // Because _lastBleState starts as Off, the first On notification counts as a
            // transition. A repeated On while unfocused only marks a reconnect as owed.
            if (state != _lastBleState)
            {
                _lastBleState = state;
                logger.Trace("BLE State changed {0}", state);
                if (state == BLEState.On)
                {
                    // When the entry flow is not completed, the connection manager is reset
                    // instead of connected, because Connect would refuse in that case anyway.
                    if (!_persistenceManager.EntryFlowCompleted())
                    {
                        //This can happen if you deleted device chip in the middle of migrations process, or if you have left the app
                        //and deleted one of the instruments - then you want to reconnect again - in this case
                        //we want to start the migrationflow
                        await _connectionManager.Reset(false, true);
                    }
                    else
                    {
                        await Connect();
                    }
                }
            }
            else
            {
                if (state == BLEState.On && !_appStateManager.IsAppFocused)
                {
                    _reconnectOnFocus = true;
                }
            }
        }

        private async Task Connect()
        {
            logger.Trace("Connect() reconnectOnFocus={0}", _reconnectOnFocus);
            // The flag is cleared before any early return, so a Connect that gives up because BLE
            // is off or the entry flow is incomplete still uses up the owed reconnect.
            _reconnectOnFocus = false;
            await _delayedActionConnect.CancelAsync();
            if (_bleManager.State != BLEState.On)
            {
                return;
            }

            if (!_persistenceManager.EntryFlowCompleted())
            {
                logger.Info("Does not reconnect, entry flow not completed");
                return;
            }
            logger.Info("Connect if appActive={0} or !disconnectWhenGoingToBackground={1}", _appStateManager.IsAppActive,!_configurationManager.DisconnectWhenGoingToBackground);
            // Example: with the app inactive and DisconnectWhenGoingToBackground false, discovery
            // still resumes; with the app inactive and the setting true, nothing happens.
            if (_appStateManager.IsAppActive || !_configurationManager.DisconnectWhenGoingToBackground)
            {
                _connectionManager.ResumeDiscovery();
            }
        }

        private async Task DisconectAsync(bool force)
        {
            // Without force, the app-state test is the exact opposite of the one Connect uses, so
            // for a given state at most one of the two helpers acts.
            if ( force || (!_appStateManager.IsAppActive && _configurationManager.DisconnectWhenGoingToBackground))
            {
                await _delayedActionConnect.CancelAsync();
                await _connectionManager.DisconnectAsync();
            }
        }
    }
}
