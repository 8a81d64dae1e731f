using System.Windows.Input;
using SmartApp.Core.Enumerations;
using SmartApp.Core.Models;
using Xamarin.Forms;

namespace SmartApp.Views.Controls.BannerViewGroup
{
    /// <summary>
    /// One banner of a BannerGroup: the banner's text and a close icon that runs CloseBannerViewCommand with its type's name.
    /// </summary>
    public class BannerView : ContentView
    {
        public static readonly BindableProperty CloseBannerViewCommandProperty = BindableProperty.Create(nameof(CloseBannerViewCommand), typeof(ICommand), typeof(BannerView));
        public static readonly BindableProperty BannerDataProperty = BindableProperty.Create(nameof(BannerData), typeof(BannerDataModel), typeof(BannerView));

        public BannerView()
        {
            var text = new Label { TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
            // The bindings take the view itself as their source, so they work whatever
            // BindingContext a parent sets.
            text.SetBinding(Label.TextProperty, new Binding("BannerData.Text", source: this));
            var close = new Image { Source = "close_wht.png", HorizontalOptions = LayoutOptions.End };
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(CloseBannerViewCommand), source: this));
            // The "{0}" format turns the BannerType enum into its name, so the command gets a
            // string.
            closeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(BannerType), stringFormat: "{0}", source: this));
            close.GestureRecognizers.Add(closeTap);
            // Both children share the single grid cell. End keeps the icon at the right, over the
            // text.
            Content = new Grid { Children = { text, close } };
        }

        /// <summary>
        /// BannerType is a plain property, not a bindable one. Its OnPropertyChanged is what
        /// refreshes the command parameter binding.
        /// </summary>
        private BannerType _bannerType;

        public BannerType BannerType
        {
            get => _bannerType;
            set
            {
                _bannerType = value;
                OnPropertyChanged();
            }
        }

        public BannerDataModel BannerData
        {
            get => (BannerDataModel)GetValue(BannerDataProperty);
            set => SetValue(BannerDataProperty, value);
        }

        public ICommand CloseBannerViewCommand
        {
            get => (ICommand)GetValue(CloseBannerViewCommandProperty);
            set => SetValue(CloseBannerViewCommandProperty, value);
        }
    }
}
