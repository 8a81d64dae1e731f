namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Signal processing platform a firmware package is built for (FirmwareUpdateData.AlgoPlatform).
    /// It lives beside the cloud data formats that carry it; the other BleIdentifier types are in BLE.XPlatform.RemoteCommunication.
    /// </summary>
    public enum AlgoPackage
    {
        P4,
        DK,
        DKII,
        DKIII,
        DK_UHP
    }
}
