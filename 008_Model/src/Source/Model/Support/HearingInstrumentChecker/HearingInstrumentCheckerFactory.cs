/*
 * Builds a new HearingInstrumentCheckerBase on each call and returns it as an already completed
 * task, leaving HearingInstrumentInfo for the caller to assign.
 */
using System.Threading.Tasks;
using Common;

namespace Model
{
    public class HearingInstrumentCheckerFactory :
        ICreator<HearingInstrumentCheckerBase>
    {
        public Task<HearingInstrumentCheckerBase> CreateInstance()
        {
            HearingInstrumentCheckerBase hearingInstrumentCheckerV1 = 
                new HearingInstrumentCheckerBase();

            return Task.FromResult(hearingInstrumentCheckerV1) ;
        }
    }
}
