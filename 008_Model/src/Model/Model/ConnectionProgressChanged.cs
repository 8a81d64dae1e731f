/*
 * Declares a callback receiving an IHearingInstrument, the type of that interface's
 * ConnectionProgressChanged event.
 */
namespace Model
{
    public delegate void ConnectionProgressChanged(IHearingInstrument instrument);
}
