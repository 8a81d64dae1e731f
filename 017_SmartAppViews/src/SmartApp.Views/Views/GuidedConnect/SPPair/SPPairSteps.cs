namespace SmartApp.Views.Views.GuidedConnect.SPPair
{
    /// <summary>
    /// The sound processors are being connected.
    /// </summary>
    public class SPConnectionProgress : GuidedConnectScreen
    {
        public SPConnectionProgress()
        {
            AddText("SoundProcessorConnectingText");
            AddActivityIndicator();
        }
    }

    /// <summary>
    /// Pairing failed: how to pair, or try again.
    /// </summary>
    public class SPPairFailScreen : GuidedConnectScreen
    {
        public SPPairFailScreen()
        {
            AddText("PairFailText");
            AddText("PairFailReminderInfoText");
            AddButton("PairFailButtonShowMeHowText", "ShowMeHowTapCommand");
            AddButton("PairFailButtonRetryText", "RetryDetectionProcessCommand");
        }
    }

    /// <summary>
    /// Restart the sound processors, then try again.
    /// </summary>
    public class SPRestartScreen : GuidedConnectScreen
    {
        public SPRestartScreen()
        {
            AddText("RestartSPInfoText");
            AddButton("RetryText", "RetryDetectionProcessCommand");
        }
    }
}
