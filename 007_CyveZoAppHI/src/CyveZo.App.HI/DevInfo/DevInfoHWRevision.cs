namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// Hardware revision string of the Device Information service.
    /// </summary>
    public class DevInfoHWRevision : StringProperty
    {
        public string GetHardwareRevision()
        {
            return GetString();
        }
    }
}
