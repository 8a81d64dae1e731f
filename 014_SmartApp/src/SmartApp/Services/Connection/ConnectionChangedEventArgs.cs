/*
 * Event data that tells subscribers why a connection changed. The reason is fixed at construction.
 */
using System;

namespace SmartApp.Core.Services.Connection
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(ConnectionChangeReason reason)
        {
            Reason = reason;
        }

        public ConnectionChangeReason Reason { get; }
    }
}
