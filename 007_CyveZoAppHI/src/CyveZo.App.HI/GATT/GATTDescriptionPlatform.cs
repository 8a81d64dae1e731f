namespace CyveZo.App.HI.GATT
{
    /// <summary>
    /// Identifier for the GATT server description based on the firmwares source.
    /// </summary>
    public enum GATTDescriptionPlatform
    {
        /// <summary>
        /// Earlier firmware
        /// </summary>
        Palpatine4,
        /// <summary>
        /// Earlier firmware
        /// </summary>
        Palpatine5,
        /// <summary>
        /// Earlier firmware
        /// </summary>
        Palpatine6,
        /// <summary>
        /// Firmware update mode
        /// </summary>
        Palpatine6DFU,
        /// <summary>
        /// Bluegiga based hearing instrument firmware
        /// </summary>
        Dooku1,
        /// <summary>
        /// Bluegiga based hearing instrument firmware in firmware update mode
        /// </summary>
        Dooku2,
        /// <summary>
        /// Bluegiga based hearing instrument firmware
        /// </summary>
        Dooku3,
        /// <summary>
        /// VA7 firmware name (fork of Nordic Palpatine)
        /// </summary>
        Mystique1,
        /// <summary>
        /// Third-party firmware
        /// </summary>
        NonGN,
        /// <summary>
        /// Earlier firmware with the P5 service (UniCorn)
        /// </summary>
        Palpatine5UniCorn
    }
}
