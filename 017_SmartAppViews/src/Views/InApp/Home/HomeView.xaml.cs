using SmartApp.ViewModel;
using SmartApp.ViewModel.InApp.Home;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ViewBase<HomeViewModel>
    {
        private static readonly Easing EASING_IN_ANIMATION = Easing.CubicIn;
        private static readonly Easing EASING_OUT_ANIMATION = Easing.CubicOut;

        public HomeView()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(20, 0, 10, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                if (Device.RuntimePlatform == Device.iOS)
                {
                    nameLabel.FontSize = 16;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    nameLabel.FontSize = 14;
                }

                var itemFrame = new Frame
                {
                    Margin = new Thickness(3, 3, 3, 0),
                    Padding = new Thickness(10),
                    BackgroundColor = new Color(1, 1, 1, 0.3137255012989044),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HasShadow = false,
                    CornerRadius = 0f,
                    Content = nameLabel
                };

                return new ViewCell { View = itemFrame };
            });
        }
    }
}
