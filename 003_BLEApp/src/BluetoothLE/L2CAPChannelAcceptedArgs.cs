/*
 * Event arguments that carry the IBLEL2CAPChannel passed in, which stays read-only after
 * construction.
 */
using System;

namespace BLE
{
    public class L2CAPChannelAcceptedArgs : EventArgs
    {
        public IBLEL2CAPChannel Channel { get; }

        public L2CAPChannelAcceptedArgs(IBLEL2CAPChannel channel)
        {
            Channel = channel;
        }
    }
}
