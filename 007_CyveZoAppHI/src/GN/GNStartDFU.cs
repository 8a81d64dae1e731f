/*
 * Puts the instrument into DFU mode by writing 0x00, then 0x01, then 0x01 again. After each of the
 * first two writes, a thread-pool task blocks on a ManualResetEvent for up to 12000 ms, and
 * FirstStep sets that event on any property change. The sequence moves to the next step whether
 * the event was set or the timeout ran out.
 */
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.HI.Platform;
using System.Threading;
using Common;
using CyveZo.App.Tracing;

namespace CyveZo.App.HI.GN
{
    public class GNStartDFU : PlatformProperty
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNStartDFU>();
        private readonly CyveZo.App.Tracing.ITracer _tracer;

        public GNStartDFU()
        {
            // The constructor blocks until the singleton tracer task has finished.
            var taskITracer = Singleton.Get<ITracer>();
            taskITracer.Wait();
            _tracer = taskITracer.Result;
        }

        public override string ToString()
        {
            return "Start DFU property";
        }

        public async Task StartDFUMode()
        {
            _tracer.Log("RFU/DFU", "GNStartDFU.StartDFUMode start");
            // The event and its handler are created on the first call only, so later calls reuse
            // them without adding the handler twice.
            if (mre == null)
            {
                OnPropertyChanged += FirstStep;
                mre = new ManualResetEvent(false);
            }
            logger.Trace("DFU Step 1");

            // Resetting before each write keeps a notification from an earlier step from releasing
            // this wait.
            mre.Reset();
            await Write(new byte[] { 0x00 });
            await Task.Run(() => mre.WaitOne(12000));

            logger.Trace("DFU Step 2");

            mre.Reset();
            await Write(new byte[] { 0x01 });
            await Task.Run(() => mre.WaitOne(12000));

            logger.Trace("DFU Step 3 - booting");

            await Write(new byte[] { 0x01 });
        }

        ManualResetEvent mre;

        public override bool PreventNotification
        {
            get
            {
                return false;
            }
        }

        private void FirstStep(IHIProperty prop)
        {
            mre.Set();
        }
    }
}
