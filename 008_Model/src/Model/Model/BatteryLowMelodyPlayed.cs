/*
 * Declares a parameterless void callback, the type of IHearingInstrument's BatteryLowMelodyPlayed
 * event.
 */
namespace Model
{
    public delegate void BatteryLowMelodyPlayed();
}
