using System.Threading;

namespace SmartApp.Core
{
    public static class ThreadingHelper
    {
        /// <summary>
        /// Causes the calling thread to sleep, without preventing interruption by alert.
        /// </summary>
        /// <remarks>
        /// <see cref="System.Threading.Thread.Sleep(int)"/>
        /// </remarks>
        /// <param name="milliseconds">Time interval.</param>
        public static void Sleep(int milliseconds)
        {
            using (var dummyManualResetEvent = new ManualResetEvent(false))
            {
                dummyManualResetEvent.WaitOne(milliseconds);
            }
        }
    }
}
