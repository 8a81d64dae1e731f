/*
 * Relays app foreground and background transitions from a platform activity delegate as this
 * service's own events. They are raised with the service as sender and empty arguments. App state
 * queries and status bar visibility changes are forwarded to the same delegate.
 */
using System;

namespace SmartApp.Core.Services
{
    public class ApplicationActivityService : IApplicationActivityService
    {
        IAppActivityDelegate activityDelegate;

        public event EventHandler AppEnteredForeground;
        public event EventHandler AppEnteredBackground;

        public string CurrentAppState => activityDelegate.CurrentAppState;

        public ApplicationActivityService(IAppActivityDelegate activityDelegate)
        {
            // Subscribes before the delegate is stored. Nothing unsubscribes, so the delegate
            // keeps this service reachable for as long as the delegate lives.
            activityDelegate.EnteredForeground += HandleAppEnteredForeground;
            activityDelegate.EnteredBackground += HandleAppEnteredBackground;

            this.activityDelegate = activityDelegate;
        }

        private void HandleAppEnteredBackground(object sender, EventArgs e)
        {
            AppEnteredBackground?.Invoke(this, EventArgs.Empty);
        }

        private void HandleAppEnteredForeground(object sender, EventArgs e)
        {
            AppEnteredForeground?.Invoke(this, EventArgs.Empty);
        }

        public void ChangeStatusBarVisibility(bool hidden)
        {
            activityDelegate.ChangeStatusBarVisibility(hidden);
        }
    }
}
