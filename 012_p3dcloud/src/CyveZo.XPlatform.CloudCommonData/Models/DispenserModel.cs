namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Contact details of the dispenser of a hearing instrument.
    /// </summary>
    public class DispenserModel
    {
    }

    /// <summary>
    /// Pairing information of the hearing instruments.
    /// </summary>
    public class CallanoPairingInfoModel
    {
    }
}
