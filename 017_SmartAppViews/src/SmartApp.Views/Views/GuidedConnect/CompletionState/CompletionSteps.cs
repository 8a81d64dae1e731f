namespace SmartApp.Views.Views.GuidedConnect.CompletionState
{
    /// <summary>
    /// The app and the sound processors are in sync.
    /// </summary>
    public class AppSynchronisedScreen : GuidedConnectScreen
    {
        public AppSynchronisedScreen()
        {
            AddText("ConnectionCompleteStateText");
        }
    }

    /// <summary>
    /// The connection failed: try again, or leave.
    /// </summary>
    public class AppSynchronisedFail : GuidedConnectScreen
    {
        public AppSynchronisedFail()
        {
            AddText("ConnectionFailedText");
            AddButton("RetryText", "RetryDetectionProcessCommand");
            AddButton("ExitGuidedConnectText", "ExitGuidedConnectCommand");
        }
    }
}
