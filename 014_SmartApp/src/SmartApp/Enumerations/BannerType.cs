/*
 * Categories of banner. Unknown is 0, and the remaining kinds follow.
 */
namespace SmartApp.Core.Enumerations
{
    public enum BannerType
    {
        Unknown = 0,
        Volume,
        Battery,
        RemoteConnectionSoundProcessor,
        SoundProcessorUpdate,
        App,
        Network,
        Other
    }
}
