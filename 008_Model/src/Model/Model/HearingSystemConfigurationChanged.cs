/*
 * Declares a callback receiving the new configuration, the type of IHearingSystem's configuration
 * change event.
 */
namespace Model
{
    public delegate void HearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration);
}
