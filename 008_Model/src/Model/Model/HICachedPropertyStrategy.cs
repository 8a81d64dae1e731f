using System;

namespace Model
{
    /// <summary>
    /// Strategy for cached properties, whether based on fitting or firmware
    /// </summary>
    [Flags]
    public enum HICachedPropertyStrategy
    {
        /// <summary>
        /// No cached value
        /// </summary>
        None = 0,
        /// <summary>
        /// Cached value should be based on the fitting
        /// </summary>
        Fitting = 1,
        /// <summary>
        /// Cached value should be based on the firmware
        /// </summary>
        Firmware = 2,
        /// <summary>
        /// Cached value should reload only on request 
        /// </summary>
        OnlyOnRequest = 4
    }
}
