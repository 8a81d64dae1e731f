/*
 * Holds the success flag, result bytes (empty by default) and manual-reset signal for one pending
 * operation.
 */
using System.Threading;

namespace BLE.Droid
{
    class OutstandingWait
    {
        internal bool Success { get; set; }
        internal byte[] Result { get; set; } = new byte[0];
        internal EventWaitHandle Handle { get; } = new EventWaitHandle(false, EventResetMode.ManualReset);
    }
}
