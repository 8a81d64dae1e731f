/*
 * Reports Xamarin.Essentials connectivity changes as a plain AccessChanged event. Listeners then
 * read InternetAccessAvailable, which is true only when network access is full Internet.
 */
using System;
using Xamarin.Essentials;

namespace SmartApp.Core.Services
{
    public class NetworkActivityService : INetworkActivityService
    {
        public event EventHandler AccessChanged;

        public NetworkActivityService()
        {
            Connectivity.ConnectivityChanged += HandleConnectivityChanged;
        }

        public bool InternetAccessAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

        private void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            AccessChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
