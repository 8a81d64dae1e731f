/*
 * Two exception types that add no state; only the second takes a message.
 */
using System;

namespace Model
{
    public class DiscoverNewHearingSystemException : Exception
    {
    }

    public class TerminateDiscoveryException : Exception
    {
        public TerminateDiscoveryException()
        {
        }

        public TerminateDiscoveryException(string message) : base(message)
        {
        }
    }
}
