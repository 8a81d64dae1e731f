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
        Undefined = Unknown
    }
}
