/*
 * Lists instrument states 0 to 3; three aliases reuse these values, for example Ready equals
 * Connected.
 */
namespace Model
{
    public enum HearingInstrumentState
    {
        NotUsed,
        Paired,
        Connecting,
        Connected,
        Disconnected = Paired,
        Ready = Connected,
        DetectingDevice = Connecting
    }
}
