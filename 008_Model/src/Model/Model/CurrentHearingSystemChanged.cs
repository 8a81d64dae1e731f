/*
 * Declares a callback given the old and new hearing system, the type of IHearingModel's obsolete
 * event.
 */
namespace Model
{
    public delegate void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem);
}
