/*
 * Discovery-aborted exception that also carries the hearing instrument information; the abort
 * reason is passed to the base constructor.
 */
namespace Model
{
    public class DiscoveryAbortedProductInformationException : DiscoveryAbortedException
    {
        public HearingInstrumentInfo HearingInstrumentInfo { get; private set; }

        public DiscoveryAbortedProductInformationException(DiscoveryAbortReason abortReason, HearingInstrumentInfo hearingInstrumentInfo)
            : base(abortReason)
        {
            HearingInstrumentInfo = hearingInstrumentInfo;
        }

    }
}
