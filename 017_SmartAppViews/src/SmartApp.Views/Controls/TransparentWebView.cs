using Xamarin.Forms;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A web view without a background of its own.
    /// </summary>
    public class TransparentWebView : WebView
    {
        public TransparentWebView()
        {
            BackgroundColor = Color.Transparent;
        }
    }
}
