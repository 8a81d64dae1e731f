namespace SmartApp.Core
{
    /// <summary>
    /// Which target platform for .NET standard.
    /// </summary>
    public interface ISystemConfiguration
    {
        /// <summary>
        /// Gets a value indicating whether this instance is on device.
        /// </summary>
        /// <value><c>true</c> if this instance is on device; otherwise, <c>false</c>.</value>
        bool OnDevice { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is on droid.
        /// </summary>
        /// <value><c>true</c> if this instance is on droid; otherwise, <c>false</c>.</value>
        bool OnDroid { get; }
    }
}
