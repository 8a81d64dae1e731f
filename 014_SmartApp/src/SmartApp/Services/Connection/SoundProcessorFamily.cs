namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Sound processor product family.
    /// </summary>
    public enum SoundProcessorFamily
    {
        Baha5,
        Baha6,
        Demo,
        Unknown,
        Coho,
        DualSoundProcessor,
        FONAKOR_X,
        BAHA5 = Baha5
    }
}
