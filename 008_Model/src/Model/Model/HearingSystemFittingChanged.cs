/*
 * Declares a parameterless void callback, the type of IHearingSystem's HearingSystemFittingChanged
 * event.
 */
namespace Model
{
    public delegate void HearingSystemFittingChanged();
}
