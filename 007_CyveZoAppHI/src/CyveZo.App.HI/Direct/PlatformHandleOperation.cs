using System;

namespace CyveZo.App.HI.Direct
{
    /// <summary>
    /// Hearing instrument operation mode.
    /// Can include multiple flags.
    /// </summary>
    [Flags]
    public enum PlatformHandleOperation
    {
        /// <summary>
        /// Read/GET
        /// </summary>
        Read = 0,
        /// <summary>
        /// Write/SET
        /// </summary>
        Write = 1,
        /// <summary>
        /// Notifiy/START
        /// </summary>
        Notify = 2,
    }
}
