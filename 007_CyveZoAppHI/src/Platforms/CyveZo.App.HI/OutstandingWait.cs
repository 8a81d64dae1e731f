/*
 * Tracks one pending wait: an unsignaled manual-reset handle, result bytes (empty by default), an
 * error code and outcome flags.
 */
using System.Threading;

namespace CyveZo.App.HI
{
    class OutstandingWait
    {
        public EventWaitHandle Handle { get; } = new EventWaitHandle(false, EventResetMode.ManualReset);
        public byte ErrorCode;
        public byte[] Result { get; set; } = new byte[0];
        public bool Success { get; set; }
        public bool Disconnected { get; set; }
    }
}
