namespace CyveZo.App.HI
{
    public enum HIPlatformConnectionState
    {
        Disconnected,
        Connecting,
        /// <summary>Connected, without a trusted bond yet</summary>
        Connected,
        /// <summary>A trusted bond is being created; the instrument may have to boot</summary>
        ValidatingConnection,
        /// <summary>Connected with the trust the instrument needs: ready to be attached to the model</summary>
        TrustedConnected,
        Attached = TrustedConnected,
        WaitingForBoot,
        Disconnecting,
        CreatingModelForHI,
        ModelCreatedForHI
    }

    /// <summary>
    /// Generations of hearing instrument interfaces, oldest first: code compares them.
    /// </summary>
    public enum HIInterfaceType
    {
        Unknown,
        ROCL1,
        BLE,
        Palpatine5,
        UniCorm,
        ROCL2,
        Platform6,
        Palpatine6,
        ROCL3,
        Dooku1,
        ROCFP2,
        Dooku2,
        Dooku3,
        Palpantine6Shining,
        Palpatine13,
        DFU,
        ThirdParty
    }

    public enum HIPlatformTrustedBondMethod
    {
        None,
        Passcode,
        TrustedBondCreated,
        Unknown
    }

    public enum HIPlatformBatteryLevel
    {
        Normal,
        Unknown
    }
}
