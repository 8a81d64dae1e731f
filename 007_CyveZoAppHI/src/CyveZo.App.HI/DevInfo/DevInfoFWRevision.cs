namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// Firmware revision string of the Device Information service.
    /// </summary>
    public class DevInfoFWRevision : StringProperty
    {
        public string GetFirmwareRevision()
        {
            return GetString();
        }
    }
}
