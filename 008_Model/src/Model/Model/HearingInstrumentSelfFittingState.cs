/*
 * Lists self-fitting states passed to IHearingInstrument.SetSelfFittingState; NotStarted is zero.
 */
namespace Model
{
    public enum HearingInstrumentSelfFittingState
    {
        NotStarted,
        HearingProfileAssesment,
        HearingProfilePersonalizationDemo
    }
}
