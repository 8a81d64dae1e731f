/*
 * Builds the page's visual tree in code: a three-row grid whose outer row heights follow the
 * visibility of the Android navigation bar and the bottom safe-area frame, around a map, location
 * radio buttons, a done button and a tooltip overlay.
 */
using System.Collections.Generic;
using SmartApp.Views.Controls;
using SmartApp.Views.Converters;
using SmartApp.Views.Effects;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp
{
    public partial class ProgramPlusLocationEditView : ViewBase<ViewModel.InApp.ProgramPlusLocationEditViewModel>
    {
        void InitializeComponent()
        {
            var isVisibleToGridLength = new IsVisibleToGridLengthConverter();

            Self = this;
            AndroidTopNavigationBar = new Frame();
            SelectLocationLabel = new Frame();
            map = new ExtendedMap();
            radioGroup = new SfRadioGroup();
            UseLocation = new SfRadioButton();
            DontUseLocation = new SfRadioButton();
            BottomAreaCompensation = new Frame();
            TooltipButton = new Button();

            OverRideBackButton = true;
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform != Device.Android);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
            UseCustomTopSafeArea = true;
            UseCustomBottomSafeArea = true;

            // Title view with the help button
            var titleTooltipButton = new SfButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ShowIcon = true,
                Opacity = 1,
                Style = (Style)GetStaticResource("SFButton_Primary"),
                HeightRequest = 30,
                WidthRequest = 44,
                Content = new Image
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HeightRequest = 25,
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("help_wht"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            titleTooltipButton.SetBinding(SfButton.CommandProperty, new Binding("ShowToolTipCommand", source: this));
            titleTooltipButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0));

            var toolTipIconLeftInset = (double)GetStaticResource("toolTipIconLeftInset");
            var titleLayout = new RelativeLayout();
            titleLayout.Children.Add(titleTooltipButton,
                Constraint.RelativeToParent(parent => parent.Width + toolTipIconLeftInset),
                Constraint.Constant(5));
            Shell.SetTitleView(this, titleLayout);

            Resources.Add("IsVisibleToGridLength", isVisibleToGridLength);

            // Root grid
            var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

            var topRow = new RowDefinition();
            topRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsVisible", converter: isVisibleToGridLength, converterParameter: "Auto", source: AndroidTopNavigationBar));
            rootGrid.RowDefinitions.Add(topRow);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var bottomRow = new RowDefinition();
            bottomRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsVisible", converter: isVisibleToGridLength, converterParameter: "Auto", source: BottomAreaCompensation));
            rootGrid.RowDefinitions.Add(bottomRow);

            // Android navigation bar
            Grid.SetRow(AndroidTopNavigationBar, 0);
            AndroidTopNavigationBar.IsVisible = Device.RuntimePlatform != Device.iOS;
            AndroidTopNavigationBar.Padding = new Thickness(0);
            AndroidTopNavigationBar.BackgroundColor = Color.FromHex("#F1BE48");
            AndroidTopNavigationBar.BorderColor = Color.Transparent;
            AndroidTopNavigationBar.HorizontalOptions = LayoutOptions.FillAndExpand;

            var navigationGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(20, 0, 20, 0),
                RowSpacing = 0
            };
            var statusBarRow = new RowDefinition();
            statusBarRow.SetBinding(RowDefinition.HeightProperty, new Binding("StatusBarGridHeight", source: this));
            navigationGrid.RowDefinitions.Add(statusBarRow);
            var navigationBarRow = new RowDefinition();
            navigationBarRow.SetBinding(RowDefinition.HeightProperty, new Binding("TopNavigationBarGridHeight", source: this));
            navigationGrid.RowDefinitions.Add(navigationBarRow);
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var backImage = new Image
            {
                HeightRequest = 25,
                WidthRequest = 28,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            backImage.SetBinding(Image.SourceProperty, new Binding("NavigateBackImage", source: this));

            var backButton = new SfButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ShowIcon = true,
                Opacity = 1,
                Style = (Style)GetStaticResource("SFButton_Primary"),
                HeightRequest = 30,
                WidthRequest = 30,
                Content = backImage
            };
            Grid.SetRow(backButton, 1);
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(SfButton.CommandProperty, new Binding("NavigationBackCommand"));
            backButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0));
            navigationGrid.Children.Add(backButton);

            var helpButton = new SfButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 30,
                WidthRequest = 35,
                ShowIcon = true,
                Opacity = 1,
                Style = (Style)GetStaticResource("SFButton_Primary"),
                Content = new Image
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("help_wht"),
                    HeightRequest = 26,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            Grid.SetRow(helpButton, 1);
            Grid.SetColumn(helpButton, 2);
            helpButton.SetBinding(SfButton.CommandProperty, new Binding("ShowToolTipCommand", source: this));
            helpButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(25));
            navigationGrid.Children.Add(helpButton);

            AndroidTopNavigationBar.Content = navigationGrid;
            rootGrid.Children.Add(AndroidTopNavigationBar);

            // Content
            var contentGrid = new Grid
            {
                RowSpacing = 1,
                BackgroundColor = Color.FromHex("#384967"),
                ColumnSpacing = 0
            };
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var mapGrid = new Grid { Margin = new Thickness(0), RowSpacing = 0 };
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new CustomLabel
            {
                Margin = new Thickness(0),
                Padding = new Thickness(30, 30, 30, 10)
            };
            Grid.SetRow(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, new Binding("MapViewTitle"));
            titleLabel.SetValue(CustomLabel.MaxFontSizeProperty, 16d);
            titleLabel.SetValue(CustomLabel.MinFontSizeProperty, 14d);
            mapGrid.Children.Add(titleLabel);

            Grid.SetRow(SelectLocationLabel, 1);
            SelectLocationLabel.HorizontalOptions = LayoutOptions.Center;
            SelectLocationLabel.BackgroundColor = Color.Beige;
            SelectLocationLabel.TranslationY = 100;
            SelectLocationLabel.SetValue(ToolTipEffect.BackgroundColorProperty, (Color)GetStaticResource("toolTipColor"));
            SelectLocationLabel.SetValue(ToolTipEffect.HasTooltipProperty, true);
            SelectLocationLabel.SetBinding(ToolTipEffect.TextProperty, new Binding("UDPLocationToolTip"));
            SelectLocationLabel.SetValue(ToolTipEffect.TextColorProperty, Color.FromRgba(0d, 0d, 0d, 1d));
            SelectLocationLabel.SetValue(ToolTipEffect.ViewNameProperty, "ProgramPlusLocationEditView");
            SelectLocationLabel.SetValue(ToolTipEffect.PositionProperty, TooltipPosition.Top);
            mapGrid.Children.Add(SelectLocationLabel);

            Grid.SetRow(map, 1);
            Grid.SetRowSpan(map, 2);
            map.SetBinding(Xamarin.Forms.Maps.Map.ItemsSourceProperty, new Binding("SPLocations"));
            map.Tapped += HandleMapTapped;
            mapGrid.Children.Add(map);

            var bottomFrame = new CustomFrame
            {
                BackgroundColor = Color.FromHex("#384967"),
                BorderColor = Color.Transparent,
                CornerRadius = 0f,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(bottomFrame, 3);
            bottomFrame.HasShadow = Device.RuntimePlatform != Device.iOS;
            bottomFrame.SetValue(CustomFrame.ShadowColorProperty, Color.FromHex("#F1BE48"));
            bottomFrame.SetValue(CustomFrame.ShadowRadiusProperty, 2f);

            var bottomStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#384967"),
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.End
            };

            radioGroup.Orientation = StackOrientation.Horizontal;
            radioGroup.Margin = new Thickness(20, 15, 20, 15);
            radioGroup.Spacing = 20;

            UseLocation.HeightRequest = 35;
            UseLocation.SetBinding(ToggleButton.TextProperty, new Binding("UseLocationText"));
            UseLocation.UncheckedColor = Color.White;
            UseLocation.CheckedColor = Color.White;
            UseLocation.FontSize = 14;
            UseLocation.TextColor = Color.White;
            UseLocation.HorizontalOptions = LayoutOptions.CenterAndExpand;
            UseLocation.StateChanged += UseLocation_StateChanged;
            radioGroup.Children.Add(UseLocation);

            DontUseLocation.HeightRequest = 35;
            DontUseLocation.SetBinding(ToggleButton.TextProperty, new Binding("DontUseLocationText"));
            DontUseLocation.UncheckedColor = Color.White;
            DontUseLocation.CheckedColor = Color.White;
            DontUseLocation.FontSize = 14;
            DontUseLocation.TextColor = Color.White;
            DontUseLocation.HorizontalOptions = LayoutOptions.CenterAndExpand;
            DontUseLocation.StateChanged += DontUseLocation_StateChanged;
            radioGroup.Children.Add(DontUseLocation);

            bottomStack.Children.Add(radioGroup);

            var doneButton = new CustomButton
            {
                Margin = new Thickness(30, 0, 30, 20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            doneButton.SetBinding(Button.TextProperty, new Binding("DoneButtonText"));
            doneButton.EnabledStyle = (Style)GetStaticResource("Button_PrimaryDark");
            doneButton.DisabledStyle = (Style)GetStaticResource("Button_PrimaryDark_Disabled");
            doneButton.SetBinding(Button.CommandProperty, new Binding("GoToNextViewCommand"));
            doneButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("AskedPermissionToGeoTagUDP"));

            var bottomSafeAreaTrigger = new DataTrigger(typeof(CustomButton))
            {
                Binding = new Binding("HasBottomSafeArea", source: this),
                Value = "True"
            };
            bottomSafeAreaTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(30, 0, 30, 2) });
            doneButton.Triggers.Add(bottomSafeAreaTrigger);

            bottomStack.Children.Add(doneButton);
            bottomFrame.Content = bottomStack;
            mapGrid.Children.Add(bottomFrame);
            contentGrid.Children.Add(mapGrid);
            rootGrid.Children.Add(contentGrid);

            // Bottom safe area
            Grid.SetRow(BottomAreaCompensation, 2);
            BottomAreaCompensation.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBottomSafeArea", source: this));
            BottomAreaCompensation.SetBinding(VisualElement.HeightRequestProperty, new Binding("BottomSafeAreaHeight", source: this));
            BottomAreaCompensation.Padding = new Thickness(0);
            BottomAreaCompensation.CornerRadius = 0f;
            BottomAreaCompensation.HasShadow = false;
            BottomAreaCompensation.Opacity = Device.RuntimePlatform == Device.Android ? 0.5 : 1;
            BottomAreaCompensation.BorderColor = Color.Transparent;
            BottomAreaCompensation.HorizontalOptions = LayoutOptions.FillAndExpand;
            BottomAreaCompensation.VerticalOptions = LayoutOptions.FillAndExpand;
            BottomAreaCompensation.BackgroundColor = Device.RuntimePlatform == Device.iOS ? Color.FromHex("#384967") : Color.Transparent;
            rootGrid.Children.Add(BottomAreaCompensation);

            // Tooltip overlay
            Grid.SetRow(TooltipButton, 1);
            TooltipButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("TooltipVisible", source: this));
            TooltipButton.BackgroundColor = Color.FromHex("#80000000");
            TooltipButton.CornerRadius = 0;
            TooltipButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            TooltipButton.VerticalOptions = LayoutOptions.FillAndExpand;
            TooltipButton.SetBinding(Button.CommandProperty, new Binding("CloseTooltipViewCommand", source: this));
            rootGrid.Children.Add(TooltipButton);

            Content = rootGrid;
        }

        /// <summary>
        /// Checks the page's own resources before the application's, so a page-level entry with the
        /// same key wins; a key found in neither throws.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
