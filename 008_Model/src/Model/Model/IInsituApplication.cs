/*
 * Controls an in-situ session on one instrument: play or stop tones, read the noise level, then
 * cancel or exit.
 */
using System;
using System.Threading.Tasks;

namespace Model
{
    public interface IInsituApplication
    {
        IHearingInstrument HearingInstrument { get; }
        Task Cancel();
        Task Exit();
        Task PlayTone(TimeSpan duration, int frequency, short decibel, bool warble);
        Task StopTone();
        Task<int> ReadNoiseLevel();


    }
}
