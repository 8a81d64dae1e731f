/*
 * Sound processor models with Unknown as 0. Undefined and the BAHA names are aliases, for example
 * BAHA5 equals Joe.
 */
namespace SmartApp.Core.Services.Connection
{
    public enum SoundProcessorModel
    {
        Unknown,
        Joe,
        Averell,
        Thor,
        Baha6Max,
        Demo,
        SoundProcessorX,
        Undefined = Unknown,
        BAHA5 = Joe,
        BAHA5Power = Averell,
        BAHA5Superpower = Thor,
        BAHA6 = Baha6Max
    }
}
