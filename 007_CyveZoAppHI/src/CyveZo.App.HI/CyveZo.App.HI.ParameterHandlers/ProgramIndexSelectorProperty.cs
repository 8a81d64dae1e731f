/*
 * Wraps a one-byte platform property that holds the selected program index. Reading takes the
 * first byte of Data. ToString maps that byte to a label. Setting writes a single byte and logs
 * start and end entries to the tracer under several categories. The constructor fetches the tracer
 * from Singleton synchronously, so it blocks until that task completes.
 */
using System;
using System.Threading.Tasks;
using Common;
using CyveZo.App.Tracing;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
	public class ProgramIndexSelectorProperty : PlatformProperty
	{
		readonly ITracer _tracer;

		public ProgramIndexSelectorProperty()
		{
			var tracingTask = Singleton.Get<ITracer>();
			tracingTask.Wait();

			_tracer = tracingTask.Result;
		}

		public byte GetProgramIndexSelector()
		{
			// A null or empty Data gives 0, which is the same value as a stored index of 0.
			if (Data != null && Data.Length > 0)
			{
				return Data[0];
			}
			return 0;
		}

		public override string ToString()
		{
			string[] programs = { "P1", "P2", "P3", "P4", "N/A", "AutoPhone", "SASA", "SASB", "SASC", "iPhone", "BTB", "NotUsedA", "NotUsedB", "NotUsedC", "NotUsedD", "AutoPhone_BTB" };

			string result = "Unknown";
			byte val = GetProgramIndexSelector();
			// Indexes 0 to 15 get a label. For example, 5 gives "5 - AutoPhone", and 20 gives "20
			// - Unknown".
			if (val < programs.Length)
			{
				result = programs[val];
			}
			return val.ToString() + " - " + result;
		}

		public async Task SetProgramIndexSelector(byte programIndex)
		{
			var operationName = typeof(ProgramIndexSelectorProperty).Name + ".SetProgramIndexSelector";

			_tracer.Log("ProgramChange", operationName + " start");
			_tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
			_tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");
			_tracer.Log("RFU/DFU", operationName + " start");

			await Write(new byte[] { programIndex });

			_tracer.Log("ProgramChange", operationName + " end");
			_tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
			_tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
		}
	}
}
