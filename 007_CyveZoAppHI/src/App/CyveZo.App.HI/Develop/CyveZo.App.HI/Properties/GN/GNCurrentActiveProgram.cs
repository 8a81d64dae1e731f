/*
 * Selects the active program and makes each write wait for a change notification. InternalWrite
 * resets an event, writes through the base, then waits on a pool thread for DataChanged to set the
 * event. Trace markers bracket the whole change.
 */
namespace CyveZo.App.HI.GN
{
    using System.Threading;
    using System.Threading.Tasks;
    using global::Common.Logging;
    using CyveZo.App.HI.Platform;
    using global::Common;
    using CyveZo.App.Tracing;
    using System;

    public class GNCurrentActiveProgram : ProgramIndexSelectorProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNCurrentActiveProgram>();

        private readonly ITracer _tracer;

        /// <summary>
        /// DataChanged sets this event; InternalWrite resets it before each write and waits on it
        /// afterwards.
        /// </summary>
        private ManualResetEvent waitingForChange = new ManualResetEvent(false);

        public GNCurrentActiveProgram() : base()
        {
            // Blocks the constructor until the tracer task from Singleton finishes.
            var retVal = Singleton.Get<ITracer>();
            retVal.Wait();

            _tracer = retVal.Result;
        }

        public byte GetCurrentActiveProgram()
        {
            return this.GetProgramIndexSelector();
        }

        protected override void DataChanged(Guid uuid, byte[] newValue)
        {
            // The program is captured before the base stores the new bytes, so the comparison is
            // between the old value and the notified value.
            byte currProg = this.GetCurrentActiveProgram();
            base.DataChanged(uuid, newValue);

            if (currProg == this.GetCurrentActiveProgram())
            {
                this.waitingForChange.Set();
            }
        }

        public Task SetCurrentActiveProgram(byte programIndex)
        {
            return this.SetProgramIndexSelector(programIndex);
        }

        public override async Task InternalWrite(byte[] data)
        {
            string operationName = $"GNCurrentActiveProgram.InternalWrite";

            _tracer.Log("ProgramChange", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");

            logger.Trace("Changing program on " + this.platform.Device.UUID);

            this.waitingForChange.Reset();
            await base.InternalWrite(data);

            // The wait runs on a pool thread so the awaiting caller's thread is not blocked. It
            // gives up after 3000 ms, and the method continues either way.
            await Task.Run(() => this.waitingForChange.WaitOne(3000));

            logger.Trace("Changed program on " + this.platform.Device.UUID);

            _tracer.Log("ProgramChange", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
            _tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
        }
    }
}
