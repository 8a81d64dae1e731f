namespace CyveZo.App.HI.DevInfo
{
    /// <summary>
    /// Model number string of the Device Information service.
    /// </summary>
    public class DevInfoModelNumber : StringProperty
    {
    }
}
