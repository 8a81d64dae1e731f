using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp.Home
{
    /// <summary>
    /// The home screen's information popup: the sound processors' status, shown above the view that asked for it.
    /// </summary>
    public class InformationView : SfPopupLayout
    {
        public InformationView()
        {
            PopupView.ShowHeader = false;
            PopupView.ContentTemplate = new DataTemplate(() =>
            {
                var statusLabel = new Label { Margin = new Thickness(20), HorizontalTextAlignment = TextAlignment.Center };
                statusLabel.SetBinding(Label.TextProperty, "DeviceStatusText");
                return statusLabel;
            });
        }

        public View AnchorView { get; private set; }

        public void DisplayPopup(View anchorView)
        {
            AnchorView = anchorView;
            BindingContext = anchorView.BindingContext;
            Show(false);
        }
    }
}
