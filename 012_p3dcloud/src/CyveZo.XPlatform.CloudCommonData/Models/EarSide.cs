namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Ear on which a hearing instrument is worn.
    /// </summary>
    public enum EarSide
    {
        Left,
        Right
    }
}
