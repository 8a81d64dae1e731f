/*
 * Lists system configurations 0 to 3; aliases reuse these values, for example Bilateral equals
 * Binaural.
 */
namespace Model
{
    public enum HearingSystemConfiguration
    {
        None,
        MonauralLeft,
        MonauralRight,
        Binaural,
        Unknown = None,
        Left = MonauralLeft,
        Right = MonauralRight,
        Bilateral = Binaural
    }
}
