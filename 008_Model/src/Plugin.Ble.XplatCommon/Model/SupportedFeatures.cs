namespace Model
{
    /// <summary>
    /// Describes various features that might be supported by a hearing instruments.
    /// </summary>
    public enum SupportedFeatures
    {
        /// <summary>
        /// The device supports MFi V1
        /// </summary>
        MFiV1Support,
        /// <summary>
        /// The device supports MFi V2
        /// </summary>
        MFiV2Support,
        /// <summary>
        /// The device has negotiated MFi V1
        /// </summary>
        MFiV1Negotiated,
        /// <summary>
        /// The device has negotiated MFi V2
        /// </summary>
        MFiV2Negotiated,
        /// <summary>
        /// The device has Watch support
        /// </summary>
        WatchSupport,
        /// <summary>
        /// The device supports AoC
        /// </summary>
        AoCSupport,
        /// <summary>
        /// The device support Sealing
        /// </summary>
        SealingSupport,
    }
}
