namespace SmartApp.Views.Controls.Enumerations
{
    /// <summary>
    /// How a volume control shows its sliders: one side, both sides on one slider, or one slider a side.
    /// </summary>
    public enum DisplayMode
    {
        None,
        Unilateral,
        Bilateral,
        BilateralExpanded
    }
}
