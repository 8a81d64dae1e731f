/*
 * Lists proximity pairing offsets, numbered RemoteControl 0 through StreamerC 4.
 */
namespace Model
{
    public enum HIProximityPairingOffset
    {
        RemoteControl,
        BTB,
        StreamerA,
        StreamerB,
        StreamerC
    }
}
