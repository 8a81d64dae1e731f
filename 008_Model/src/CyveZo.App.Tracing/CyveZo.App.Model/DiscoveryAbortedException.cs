/*
 * Exception signalling that discovery was aborted, holding the abort reason passed to its
 * constructor, which cannot be changed from outside the class.
 */
using System;

namespace Model
{
    public class DiscoveryAbortedException : Exception
    {
        public DiscoveryAbortReason AbortReason { get; private set; }

        public DiscoveryAbortedException(DiscoveryAbortReason abortReason)
        {
            AbortReason = abortReason;
        }
    }
}
