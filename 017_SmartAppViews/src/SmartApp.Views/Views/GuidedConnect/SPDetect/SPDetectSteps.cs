namespace SmartApp.Views.Views.GuidedConnect.SPDetect
{
    /// <summary>
    /// The sound processors are being detected.
    /// </summary>
    public class SPDetectScreen : GuidedConnectScreen
    {
        public SPDetectScreen()
        {
            AddText("DetectStateText");
            AddActivityIndicator();
        }
    }

    /// <summary>
    /// No sound processor was detected: try again, or leave.
    /// </summary>
    public class SPDetectErrorScreen : GuidedConnectScreen
    {
        public SPDetectErrorScreen()
        {
            AddText("DetectFailInfoText");
            AddText("DetectFailText");
            AddButton("RetryText", "RetryDetectionProcessCommand");
            AddButton("ExitGuidedConnectText", "ExitGuidedConnectCommand");
        }
    }
}
