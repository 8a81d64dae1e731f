namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// Serial number string of the Device Information service.
    /// </summary>
    public class DevInfoSerialNumber : StringProperty
    {
        public string GetSerialNumber()
        {
            return GetString();
        }
    }
}
