/*
 * Names the two instrument sides, with Left as the default zero value.
 */
namespace Model
{
    public enum HearingInstrumentSide
    {
        Left,
        Right
    }
}
