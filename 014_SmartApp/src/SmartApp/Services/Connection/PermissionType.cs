namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Specifies the type of permission requested.
    /// </summary>
    public enum PermissionType
    {
        LocationInUse,

        LocationAlways,

        Bluetooth,

        /// <summary>
        /// These aliases share the values above, so a switch cannot case both an alias and its base
        /// member.
        /// </summary>
        Location = LocationInUse,
        ForegroundLocation = LocationInUse,
        BackgroundLocation = LocationAlways,
        BluetoothLE = Bluetooth
    }
}
