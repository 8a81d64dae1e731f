/*
 * Reports whether the network is available, exposes a StatusChanged event, and gives nullable up
 * and down speeds plus a network type string.
 */
using System;

namespace Common
{
    public interface INetworkMonitor
    {
        bool IsNetworkAvailable { get; }
        event EventHandler<NetworkMonitorEventArgs> StatusChanged;

        int? GetDownSpeed();
        int? GetUpSpeed();
        string GetNetworkType();

    }

}
