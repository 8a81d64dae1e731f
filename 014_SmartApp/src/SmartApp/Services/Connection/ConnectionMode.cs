namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// @data_structure
    /// Specifies which mode of connection (unilateral vs bilateral) for either Baha BP100/BP110 or Baha5 (or devices that share with it, like the Ponto5 Pro).
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// One side fitted.
        /// </summary>
        Unilateral,

        /// <summary>
        /// Two sides fitted but devices are not bonded/sync:ed.
        /// </summary>
        Bilateral,

        /// <summary>
        /// Two fitted and sync:ed.
        /// </summary>
        BilateralSync,

        /// <summary>
        /// No second side: one side fitted.
        /// </summary>
        None = Unilateral,

        /// <summary>Two sides fitted, not sync:ed (016's name).</summary>
        Bimodal = Bilateral,

        /// <summary>Two sides fitted and sync:ed (016's name).</summary>
        Synchronized = BilateralSync,
    }
}
