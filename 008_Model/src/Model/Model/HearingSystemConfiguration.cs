namespace Model
{
    public enum HearingSystemConfiguration
    {
        None,
        MonauralLeft,
        MonauralRight,
        Binaural
    }
}
