namespace CyveZo.XPlatform.CloudCommonData.ModelData
{
    /// <summary>
    /// Status of a Live Assistance (Tele-Audiology) session.
    /// </summary>
    public class TeleAudiologySessionStatus
    {
        public string SessionID { get; set; }
        public TAAppConnectionStatus Status { get; set; }
    }
}
