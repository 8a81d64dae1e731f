namespace CyveZo.App.HI.RegContent
{
    /// <summary>
    /// The kind of receiver an instrument detects in its receiver-in-ear data.
    /// </summary>
    public enum ReceiverType : byte
    {
        Unknown = 0,
        Standard = 1,
        ActiveVent = 2
    }
}
