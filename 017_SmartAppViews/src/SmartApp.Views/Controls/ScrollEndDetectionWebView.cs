using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A web view that tells (IsBottomReached, two-way) when the user has scrolled to the end of its page.
    /// </summary>
    public class ScrollEndDetectionWebView : WebView
    {
        public static readonly BindableProperty IsBottomReachedProperty = BindableProperty.Create(nameof(IsBottomReached), typeof(bool), typeof(ScrollEndDetectionWebView), false, BindingMode.TwoWay);

        public bool IsBottomReached
        {
            get => (bool)GetValue(IsBottomReachedProperty);
            set => SetValue(IsBottomReachedProperty, value);
        }
    }
}
