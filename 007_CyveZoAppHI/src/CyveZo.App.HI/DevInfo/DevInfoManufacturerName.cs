namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// Manufacturer name string of the Device Information service.
    /// </summary>
    public class DevInfoManufacturerName : StringProperty
    {
    }
}
