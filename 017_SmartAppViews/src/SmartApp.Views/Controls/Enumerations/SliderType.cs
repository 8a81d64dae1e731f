namespace SmartApp.Views.Controls.Enumerations
{
    /// <summary>
    /// The upper (primary) or lower (secondary) slider of a volume control.
    /// </summary>
    public enum SliderType
    {
        Primary,
        Secondary
    }
}
