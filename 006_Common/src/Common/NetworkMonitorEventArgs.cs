/*
 * Event arguments that carry no data beyond EventArgs itself.
 */
using System;

namespace Common
{
    public class NetworkMonitorEventArgs : EventArgs
    {
    }
}
