/*
 * Lists states passed to IConsentContext.SubmitStatusForCurrentStep; Unknown is the default zero
 * value.
 */
namespace Model
{
    public enum ConsentStepState
    {
        Unknown,
        Declined,
        Accepted,
        Selected
    }
}
