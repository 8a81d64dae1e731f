/*
 * Swaps the button's Style between two styles set by the caller. Setting either style, or any
 * change of IsEnabled, runs the same selection step, which picks the style for the current enabled
 * state.
 */
using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A button that takes EnabledStyle while it is enabled and DisabledStyle while it is not.
    /// </summary>
    public class CustomButton : Button
    {
        private Style enabledStyle;
        private Style disabledStyle;

        public Style EnabledStyle
        {
            get => enabledStyle;
            set
            {
                enabledStyle = value;
                // Applying on set makes the result independent of whether the styles or IsEnabled
                // are assigned first.
                ApplyStyle();
            }
        }

        public Style DisabledStyle
        {
            get => disabledStyle;
            set
            {
                disabledStyle = value;
                ApplyStyle();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
            {
                ApplyStyle();
            }
        }

        private void ApplyStyle()
        {
            var style = IsEnabled ? EnabledStyle : DisabledStyle;
            // A null style for the current state leaves Style as it is, so a button with only
            // EnabledStyle keeps that style when it is disabled.
            if (style != null)
            {
                Style = style;
            }
        }
    }
}
