namespace SmartApp.Core
{
    /// <summary>
    /// The battery level enum, represents the level of battery life which 
    /// indicates how much energy is in the cell.
    /// </summary>
    public enum BatteryLevel
    {
        Unknown,
        // Battery low
        Low,
        // Battery medium
        Mid,
        // Battery high
        High,
        Full = High
    }
}
