/*
 * Builds the locate page in code, showing bilateral or unilateral signal bars depending on
 * IsBilateral.
 */
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using SmartApp.ViewModel.InApp.LocateDevice;

namespace SmartApp.Views.Views.InApp.LocateDevice
{
    public partial class LocateDevicesView : ViewBase<LocateDevicesViewModel>
    {
        /// <summary>
        /// Self is set first because later bindings use it as their source.
        /// </summary>
        private void InitializeComponent()
        {
            Self = this;
            if (Device.RuntimePlatform == Device.iOS)
                NavigationPage.SetHasNavigationBar(this, true);
            else if (Device.RuntimePlatform == Device.Android)
                NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
            UseCustomTopSafeArea = true;
            UseCustomBottomSafeArea = false;
            HasBottomSafeArea = true;
            HideBackNavigationButton = false;
            ToolTipIsEnabled = true;
            Resources.Add("InverseBool", new Converters.InverseBoolConverter());
            Shell.SetTitleView(this, new Controls.NavigationControl.ShellPageTitleView { BindingContext = Self });
            var navigationHeader = new Controls.NavigationControl.AppFrame();
            navigationHeader.SetValue(Controls.NavigationControl.AppFrame.CloseViewIconEnabledProperty, false);
            navigationHeader.SetValue(Controls.NavigationControl.AppFrame.ToolTipIsEnabledProperty, true);
            navigationHeader.SetBinding(Controls.NavigationControl.AppFrame.ShowToolTipCommandProperty,
                new Binding("ShowToolTipCommand", source: Self));
            navigationHeader.BackgroundColor = (Color)Application.Current.Resources["callanoColor"];
            var parentGrid = new Grid();
            parentGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            parentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            parentGrid.BackgroundColor = (Color)Application.Current.Resources["bahaBackgroundColor"];
            parentGrid.ColumnSpacing = 0;
            parentGrid.RowSpacing = 0;
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bottomAreaBinding = new Binding {Source = BottomAreaCompensation, Path = "IsVisible", Converter = (IValueConverter)Application.Current.Resources["IsVisibleToGridLength"], ConverterParameter = "Auto"};
            var bottomAreaRow = new RowDefinition {Height = GridLength.Auto};
            bottomAreaRow.SetBinding(RowDefinition.HeightProperty, bottomAreaBinding);
            parentGrid.RowDefinitions.Add(bottomAreaRow);
            LocateRSSTop = new Frame();
            Grid.SetRow(LocateRSSTop, 0);
            LocateRSSTop.TranslationY = -50;
            LocateRSSTop.VerticalOptions = LayoutOptions.Center;
            LocateRSSTop.BackgroundColor = Color.Transparent;
            LocateRSSTop.SetValue(Effects.ToolTipEffect.BackgroundColorProperty,
                (Color)Application.Current.Resources["toolTipColor"]);
            LocateRSSTop.SetValue(Effects.ToolTipEffect.HasTooltipProperty, true);
            LocateRSSTop.SetBinding(Effects.ToolTipEffect.TextProperty,
                new Binding {Path = nameof(LocateDevicesViewModel.LocateRSSTopToolTip)});
            LocateRSSTop.SetValue(Effects.ToolTipEffect.TextColorProperty, new Color(0, 0, 0, 1));
            LocateRSSTop.SetValue(Effects.ToolTipEffect.ViewNameProperty, nameof (LocateDevicesView));
            LocateRSSTop.SetValue(Effects.ToolTipEffect.PositionProperty, Effects.TooltipPosition.Top);
            parentGrid.Children.Add(LocateRSSTop);
            headerIcon = new Grid();
            Grid.SetRow(headerIcon, 0);
            headerIcon.RowSpacing = 0;
            headerIcon.BackgroundColor = Color.Transparent;
            headerIcon.VerticalOptions = LayoutOptions.FillAndExpand;
            headerIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.IsBilateral"
            });
            headerIcon.FlowDirection = FlowDirection.LeftToRight;
            headerIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            headerIcon.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            
            var bilateralViewGrid = new Grid();
            Grid.SetRow(bilateralViewGrid, 0);
            bilateralViewGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            bilateralViewGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            bilateralViewGrid.BackgroundColor = Color.Transparent;
            bilateralViewGrid.Margin = new Thickness(10, 40, 10, 10);
            bilateralViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(94, GridUnitType.Absolute)});
            bilateralViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            bilateralViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bilateralViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            bilateralViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute)});
            
            var deviceLeftIcon = new Image
            {
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 30,
                WidthRequest = 30,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Source = new FileImageSource
                {
                    File = "left_side.png"
                },
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(deviceLeftIcon, 1);
            deviceLeftIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding{Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.DeviceLeftConnected", Mode = BindingMode.Default});
            bilateralViewGrid.Children.Add(deviceLeftIcon);

            var deviceRightIcon = new Image
            {
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 30,
                WidthRequest = 30,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Source = new FileImageSource
                {
                    File = "right_side.png"
                },
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(deviceRightIcon, 3);
            deviceRightIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding{Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.DeviceRightConnected", Mode = BindingMode.Default});
            bilateralViewGrid.Children.Add(deviceRightIcon);

            headerIcon.Children.Add(bilateralViewGrid);

            var bilateralProgressBarGrid = new Grid
            {
                RowSpacing = 0
            };
            Grid.SetRow(bilateralProgressBarGrid, 1);
            bilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)});
            bilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});
            bilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)});

            var gettingCloserBilateral = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(gettingCloserBilateral, 0);
            gettingCloserBilateral.SetBinding(Label.TextProperty, new Binding
            {
                Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.GettingCloserText"
            });
            
            bilateralProgressBarGrid.Children.Add(gettingCloserBilateral);

            bilateralProgressBarParent = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(bilateralProgressBarParent, 1);
            bilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});
            bilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            bilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});

            bilateralProgressBar = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 130,
                Rotation = 270,
                Scale = 1
            };
            Grid.SetColumn(bilateralProgressBar, 1);
            
            bilateralProgressBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});
            bilateralProgressBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});

            var gridLeftSide = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(gridLeftSide, 0);
            
            var progressBarBackgroundLeft = new BoxView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                HeightRequest = 2,
                CornerRadius = 0
            };
            gridLeftSide.Children.Add(progressBarBackgroundLeft);
            
            var progressBarLeft = new SfLinearProgressBar
            {
                AnimationDuration = 5000,
                HeightRequest = 6,
                WidthRequest = 1000,
                TrackHeight = 6,
                ProgressColor = new Color(241/255.0f, 190 / 255.0f, 72 / 255.0f),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TrackColor = new Color(0,0,0,0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            progressBarLeft.SetBinding(SfLinearProgressBar.ProgressProperty, new Binding
            {
                Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.RssiLevelLeft"
            });
            gridLeftSide.Children.Add(progressBarLeft);
            bilateralProgressBar.Children.Add(gridLeftSide);
            
            var gridRightSide = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(gridRightSide, 1);

            var progressBarBackgroundRight = new BoxView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                HeightRequest = 2,
                CornerRadius = 0
            };
            gridRightSide.Children.Add(progressBarBackgroundRight);

            var progressBarRight = new SfLinearProgressBar
            {
                AnimationDuration = 5000,
                HeightRequest = 6,
                WidthRequest = 1000,
                TrackHeight = 6,
                ProgressColor = new Color(241 / 255.0f, 190 / 255.0f, 72 / 255.0f),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TrackColor = new Color(0, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            progressBarRight.SetBinding(SfLinearProgressBar.ProgressProperty, new Binding
            {
                Path = $"{nameof(LocateDevicesViewModel.LevelViewModel)}.RssiLevelRight"
            });
            gridRightSide.Children.Add(progressBarRight);

            bilateralProgressBar.Children.Add(gridRightSide);

            bilateralProgressBarParent.Children.Add(bilateralProgressBar);

            var gettingFartherAwayBilateral = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(gettingFartherAwayBilateral, 2);
            gettingFartherAwayBilateral.SetBinding(Label.TextProperty, new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.GettingFartherAwayText"
            });

            bilateralProgressBarGrid.Children.Add(bilateralProgressBarParent);
            bilateralProgressBarGrid.Children.Add(gettingFartherAwayBilateral);

            headerIcon.Children.Add(bilateralProgressBarGrid);

            parentGrid.Children.Add(headerIcon);

            headerIconUnilateral = new Grid();
            Grid.SetRow(headerIconUnilateral, 0);
            headerIconUnilateral.RowSpacing = 0;
            headerIconUnilateral.BackgroundColor = Color.Transparent;
            headerIconUnilateral.VerticalOptions = LayoutOptions.FillAndExpand;
            headerIconUnilateral.HorizontalOptions = LayoutOptions.FillAndExpand;
            var headerIconBinding = new Binding
            {
                Converter = (IValueConverter) Resources["InverseBool"],
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.IsBilateral"
            };
            headerIconUnilateral.SetBinding(VisualElement.IsVisibleProperty, headerIconBinding);
            headerIconUnilateral.FlowDirection = FlowDirection.LeftToRight;
            headerIconUnilateral.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            headerIconUnilateral.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var unilateralLevelIndicator = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 40, 0, 0),
                BackgroundColor = Color.Transparent,
                Spacing = 136
            };
            Grid.SetRow(unilateralLevelIndicator, 0);

            var leftArrowImage = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Source = new FileImageSource
                {
                    File = "left_side.png"
                },
                HorizontalOptions = LayoutOptions.Center
            };
            leftArrowImage.SetBinding(VisualElement.IsVisibleProperty, new Binding{Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.DeviceLeftConnected"});
            unilateralLevelIndicator.Children.Add(leftArrowImage);

            var rightArrowImage = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Source = new FileImageSource
                {
                    File = "right_side.png"
                },
                HorizontalOptions = LayoutOptions.Center
            };
            rightArrowImage.SetBinding(VisualElement.IsVisibleProperty, new Binding{Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.DeviceRightConnected"});
            unilateralLevelIndicator.Children.Add(rightArrowImage);

            headerIconUnilateral.Children.Add(unilateralLevelIndicator);

            var unilateralProgressBarGrid = new Grid
            {
                RowSpacing = 0
            };
            Grid.SetRow(unilateralProgressBarGrid, 1);
            unilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)});
            unilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});
            unilateralProgressBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)});
 
            var gettingCloserUnilateral = new Label
            {
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(gettingCloserUnilateral, 0);
            gettingCloserUnilateral.SetBinding(Label.TextProperty, new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.GettingCloserText"
            });

            unilateralProgressBarGrid.Children.Add(gettingCloserUnilateral);

            unilateralProgressBarParent = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(unilateralProgressBarParent, 1);
            unilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});
            unilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            unilateralProgressBarParent.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)});

            unilateralProgressBar = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 130,
                Rotation = 270,
                Scale = 1
            };
            Grid.SetColumn(unilateralProgressBar, 1);
            unilateralProgressBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});

            var unilateralGridLeftSide = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(unilateralGridLeftSide, 0);
            var unilateralLeftGridBinding = new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.DeviceLeftConnected"
            };
            unilateralGridLeftSide.SetBinding(VisualElement.IsVisibleProperty, unilateralLeftGridBinding);

            var unilateralProgressBarBackgroundLeft = new BoxView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                HeightRequest = 2,
                CornerRadius = 0
            };
            unilateralGridLeftSide.Children.Add(unilateralProgressBarBackgroundLeft);

            var unilateralProgressBarLeft = new SfLinearProgressBar
            {
                AnimationDuration = 5000,
                HeightRequest = 6,
                WidthRequest = 1000,
                TrackHeight = 6,
                ProgressColor = new Color(241 / 255.0f, 190 / 255.0f, 72 / 255.0f),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TrackColor = new Color(0, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            unilateralProgressBarLeft.SetBinding(SfLinearProgressBar.ProgressProperty, new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.RssiLevelLeft"
            });
            unilateralGridLeftSide.Children.Add(unilateralProgressBarLeft);

            unilateralProgressBar.Children.Add(unilateralGridLeftSide);

            var unilateralGridRightSide = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(unilateralGridRightSide, 0);
            var unilateralRightGridBinding = new Binding
            {
                Converter = (IValueConverter) Resources["InverseBool"],
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.DeviceLeftConnected"
            };
            unilateralGridRightSide.SetBinding(VisualElement.IsVisibleProperty, unilateralRightGridBinding);

            var unilateralProgressBarBackgroundRight = new BoxView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray,
                HeightRequest = 2,
                CornerRadius = 0
            };
            unilateralGridRightSide.Children.Add(unilateralProgressBarBackgroundRight);

            var unilateralProgressBarRight = new SfLinearProgressBar
            {
                AnimationDuration = 5000,
                HeightRequest = 6,
                WidthRequest = 1000,
                TrackHeight = 6,
                ProgressColor = new Color(241 / 255.0f, 190 / 255.0f, 72 / 255.0f),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TrackColor = new Color(0, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            unilateralProgressBarRight.SetBinding(SfLinearProgressBar.ProgressProperty, new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.RssiLevelRight"
            });
            unilateralGridRightSide.Children.Add(unilateralProgressBarRight);

            unilateralProgressBar.Children.Add(unilateralGridRightSide);

            unilateralProgressBarParent.Children.Add(unilateralProgressBar);

            var gettingFartherAwayUnilateral = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.Transparent,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(gettingFartherAwayUnilateral, 2);
            gettingFartherAwayUnilateral.SetBinding(Label.TextProperty, new Binding
            {
                Path = $"{nameof (LocateDevicesViewModel.LevelViewModel)}.GettingFartherAwayText"
            });

            unilateralProgressBarGrid.Children.Add(unilateralProgressBarParent);
            unilateralProgressBarGrid.Children.Add(gettingFartherAwayUnilateral);

            headerIconUnilateral.Children.Add(unilateralProgressBarGrid);

            parentGrid.Children.Add(headerIconUnilateral);

            LocateRSSBottom = new Frame();
            Grid.SetRow(LocateRSSBottom, 1);
            LocateRSSBottom.BackgroundColor = (Color)Application.Current.Resources["callanoColor"];
            LocateRSSBottom.Padding = new Thickness(0, 5, 0, 20);
            LocateRSSBottom.HasShadow = false;
            LocateRSSBottom.CornerRadius = 0;
            if (Device.RuntimePlatform == Device.iOS)
                LocateRSSBottom.HeightRequest = 50;
            else if (Device.RuntimePlatform == Device.Android)
                LocateRSSBottom.HeightRequest = 44;
            LocateRSSBottom.SetValue(Effects.ToolTipEffect.BackgroundColorProperty,
                (Color)Application.Current.Resources["toolTipColor"]);
            LocateRSSBottom.SetValue(Effects.ToolTipEffect.HasTooltipProperty, true);
            LocateRSSBottom.SetBinding(Effects.ToolTipEffect.TextProperty,
                new Binding { Path = nameof(LocateDevicesViewModel.LocateRSSBottomToolTip) });
            LocateRSSBottom.SetValue(Effects.ToolTipEffect.TextColorProperty, Color.Black);
            LocateRSSBottom.SetValue(Effects.ToolTipEffect.ViewNameProperty, nameof (LocateDevicesView));
            LocateRSSBottom.SetValue(Effects.ToolTipEffect.PositionProperty, Effects.TooltipPosition.Top);
            var mapButton = new Syncfusion.XForms.Buttons.SfButton();
            mapButton.BackgroundColor = Color.Transparent;
            mapButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            mapButton.VerticalOptions = LayoutOptions.FillAndExpand;
            mapButton.ShowIcon = true;
            mapButton.Opacity = 1;
            mapButton.Style = (Style)Application.Current.Resources["SFButton_Primary"];
            mapButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandProperty,
                new Binding {Path = nameof(LocateDevicesViewModel.ShowDeviceOnMapCommand)});
            mapButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding {Path = nameof(LocateDevicesViewModel.CanShowMapView)});
            mapButton.CornerRadius = new Thickness(0);
            mapButton.Content = new Image
            {
                Source = new FileImageSource {File = "map_pin_blk"},
                HeightRequest = 38,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            LocateRSSBottom.Content = mapButton;
            parentGrid.Children.Add(LocateRSSBottom);
            TooltipButton = new Button();
            Grid.SetRow(TooltipButton, 0);
            TooltipButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("TooltipVisible", source: Self));
            TooltipButton.BackgroundColor = Color.Transparent;
            TooltipButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            TooltipButton.VerticalOptions = LayoutOptions.FillAndExpand;
            TooltipButton.SetBinding(Button.CommandProperty, new Binding("CloseTooltipViewCommand", source: Self));
            parentGrid.Children.Add(TooltipButton);
            navigationHeader.Content = parentGrid;
            Content = navigationHeader;
        }
    }
}
