namespace SmartApp.ViewModel
{
    using MvvmCross.Plugin.Messenger;
    using SmartApp.Core.Rx;
    using SmartApp.Core.Services.Connection;
    using SmartApp.ViewModel.Messages;
    using SmartApp.ViewModel.RxEvents;

    using Timer = System.Timers.Timer;

    public partial class GuidedConnectViewModel
    {
        private MvxSubscriptionToken demoModeStatusToken;

        /// <summary>
        /// Subscribes what <see cref="Clear"/> and <see cref="Restart"/> unsubscribe, and starts the checks of the
        /// screen (Bluetooth, pairing, detection, connection) as on entering it. The retry commands call it again after
        /// <see cref="Restart"/>, which leaves some of it subscribed: each handler stays subscribed once.
        /// </summary>
        private void Init()
        {
            this.IsInitialized = true;

            // The null check keeps one timer across repeated Init calls.
            this.diagnosticTimer ??= new Timer(DIAGNOSTIC_TIMOUT_DEFAULT_UNILATERAL_IN_MS);
            // The old queue is disposed together with its Bluetooth subscription before the new
            // one is made, so each call leaves exactly one.
            this.bluetoothQueue?.Dispose();
            this.bluetoothQueue = new RxQueuePubSub();
            this.bluetoothQueue.Subscribe<BluetoothOnOffEvent>(this.HandleBluetoothOnOffEvent);

            // Check for duplicated event handlers, prevent more than one being active at anytime
            this.trustedBondService.TrustedBondStateChanged -= this.HandleTrustedBondStateChanged;
            this.connectionService.DiscoveryAttemptTriggered -= this.HandleDiscoveryAttemptTrigger;
            this.connectionService.DiscoveryAttemptFailedOrTimedOut -= this.HandleDiscoveryAttemptFailedOrTimedOut;
            this.diagnostics.TrustedBondRequired -= this.HandleTrustedBondRequired;
            this.trustedBondService.TrustedBondSetupCompleted += this.HandleTrustedBondSetupCompleted;
            this.trustedBondService.TrustedBondStateChanged += this.HandleTrustedBondStateChanged;
            this.connectionService.DiscoveryAttemptTriggered += this.HandleDiscoveryAttemptTrigger;
            this.connectionService.DiscoveryAttemptFailedOrTimedOut += this.HandleDiscoveryAttemptFailedOrTimedOut;
            this.diagnostics.TrustedBondRequired += this.HandleTrustedBondRequired;

            this.trustedBondStatusToken = this.messenger.SubscribeOnMainThread<TrustedBondStageMessage>(this.HandleTrustedBondStateChanged);
            // The demo-mode token is unsubscribed before it is replaced, so DemoModeChange runs
            // once per message.
            if (this.demoModeStatusToken != null)
            {
                this.messenger.Unsubscribe<DemoModeStatusMessage>(this.demoModeStatusToken);
            }

            this.demoModeStatusToken = this.messenger.SubscribeOnMainThread<DemoModeStatusMessage>(this.DemoModeChange);

            // This is not awaited: Init returns while the checks run.
            _ = this.InitializeOnEnterOrBluetoothStateChange();
        }
    }
}
