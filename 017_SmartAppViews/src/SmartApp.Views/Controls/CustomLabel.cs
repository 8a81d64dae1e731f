using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A label whose text fits its space with a font size between MinFontSize and MaxFontSize (the platform sizes it).
    /// </summary>
    public class CustomLabel : Label
    {
        public static readonly BindableProperty MaxFontSizeProperty = BindableProperty.Create(nameof(MaxFontSize), typeof(double), typeof(CustomLabel), 0d);
        public static readonly BindableProperty MinFontSizeProperty = BindableProperty.Create(nameof(MinFontSize), typeof(double), typeof(CustomLabel), 0d);

        public double MaxFontSize
        {
            get => (double)GetValue(MaxFontSizeProperty);
            set => SetValue(MaxFontSizeProperty, value);
        }

        public double MinFontSize
        {
            get => (double)GetValue(MinFontSizeProperty);
            set => SetValue(MinFontSizeProperty, value);
        }
    }
}
