/*
 * Runs the home screen page, linking its volume and streaming slider controls, its program
 * carousel and its information icon to the shared HomeViewModel singleton. Slider events go
 * through the Handle… methods into thin Set… wrappers that call the ViewModel. ViewModel events
 * (side availability, program list refresh, shake requests) come back into the view and re-apply
 * layout or carousel state. OnAppearing wires these handlers, rebuilds the carousel and applies
 * the slider display mode without animation. The viewIsActive and isNotifyingConnectionIssues
 * flags are shared between the page lifecycle, ShowInformationView and the info-icon shake loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Serilog;
using SmartApp.Core;
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Tracking;
using SmartApp.ViewModel.InApp.Home;
using SmartApp.ViewModel.InApp.ProgramSelection;
using SmartApp.ViewModel.InApp.RemoteLiveAssist;
using SmartApp.Views.Controls;
using SmartApp.Views.Controls.Enumerations;
using SmartApp.Views.Controls.Events;
using SmartApp.Views.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ViewBase<HomeViewModel>
    {
        /// <summary>
        /// CubicIn is used for every entrance and for the expand/collapse slide; CubicOut is used
        /// only when the streaming control slides away.
        /// </summary>
        private static readonly Easing EASING_IN_ANIMATION = Easing.CubicIn;
        private static readonly Easing EASING_OUT_ANIMATION = Easing.CubicOut;
        private const int FADE_INTERVAL_IN_MS = 300;
        private const int EXPAND_COLLAPSE_INTERVAL_IN_MS = 200;
        /// <summary>
        /// Created once in the constructor and reused each time ShowInformationView opens the
        /// popup.
        /// </summary>
        private readonly InformationView informationView;

        /// <summary>
        /// Remembers the mode the user last chose on each control. None means nothing is chosen
        /// yet, and SetDisplayMode then falls back to Bilateral.
        /// </summary>
        private DisplayMode volumeLevelControlCurrentDisplayMode;
        private DisplayMode streamingLevelControlCurrentDisplayMode;

        /// <summary>
        /// Milliseconds for each of the seven shake steps, so one shake takes about 35 ms before
        /// the repeat delay.
        /// </summary>
        private const int ANIMATION_LENGTH = 5;
        //Needed to not use more CPU when the user is not on this view
        private bool viewIsActive;
        /// <summary>
        /// Kept so RefreshCarouselProgramItems can close a delete dialog that is still open when
        /// the list is rebuilt.
        /// </summary>
        private DeleteDialogBox confirmationBox;
        /// <summary>
        /// Hides the inherited member of the same name. The shake animation repeats every 3000 ms
        /// while notifications stay enabled.
        /// </summary>
        private new const int REPEAT_ANIMATION_DELAY = 3000;
        /// <summary>
        /// Set while the shake loop runs, so a second request cannot start a parallel loop.
        /// ShowInformationView also reads it to stop the loop.
        /// </summary>
        private bool isNotifyingConnectionIssues;
        private ICommand toggleFlyoutCommand;
        private ICommand showInformationView;
        private ICommand closeProgramUdpChangeNotificationCommand;
        private GridLength bottomBarGridHeight;

        /// <summary>
        /// Arch sizes are in device-independent units and are multiplied by the display density
        /// when painted.
        /// </summary>
        private const string ARCH_COLOR = "#C8D5CF";
        private const int ARCH_RADIUS = 70;
        private const int ARCH_RECT_HEIGHT = 80;
        private const int ARCH_ORIGIN = 0;
        private readonly IExceptionTrackingService exceptionTrackingService;

        /// <summary>
        /// The ViewModel is a shared singleton, so assigning DisplayAlert here makes the most
        /// recently constructed HomeView the page that shows the ViewModel's alerts.
        /// </summary>
        public HomeView()
        {
            BackgroundColor = Color.Transparent;
            ViewModel = HomeViewModel.Instance;
            InitializeComponent();
            exceptionTrackingService = Mvx.IoCProvider.Resolve<IExceptionTrackingService>();
            informationView = new InformationView();
            Shell.SetNavBarIsVisible(this, false);
            ViewModel.DisplayAlert = DoDisplayAlert;
        }

        /// <summary>
        /// Raises change notification so the bound bottom-bar row resizes when OnPropertyChanged
        /// recomputes it for the safe area.
        /// </summary>
        public GridLength BottomBarGridHeight
        {
            get => bottomBarGridHeight;
            set
            {
                bottomBarGridHeight = value;
                OnPropertyChanged(nameof(BottomBarGridHeight));
            }
        }

        public Func<string, Task> UpdateMenuIcon { get; set; }

        /// <summary>
        /// Created lazily once and reused. Each execution flips the shell flyout between open and
        /// closed.
        /// </summary>
        public ICommand ToggleFlyoutMenu => toggleFlyoutCommand ??= new Command(() => { Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented; });

        /// <summary>
        /// Hides the program change notification. On iOS it also rebuilds the carousel items
        /// afterwards.
        /// </summary>
        public ICommand CloseProgramUdpChangeNotificationCommand => closeProgramUdpChangeNotificationCommand ??= new Command(() =>
        {
            ViewModel.IsProgramUdpChangeNotificationVisible = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                RefreshCarouselProgramItems();
            }
        });
        /// <summary>
        /// Clearing NotifyOnConnectionOrLowBatteryLevelIssues makes the shake loop's while
        /// condition fail, so the icon stops shaking after its current cycle. Guided connect takes
        /// priority; the information popup opens only when it is not available, and it is anchored
        /// to the bottom bar on the main thread.
        /// </summary>
        public ICommand ShowInformationView => showInformationView ??= new Command(async () =>
        {
            if (isNotifyingConnectionIssues)
            {
                ViewModel.NotifyOnConnectionOrLowBatteryLevelIssues = false;
            }
            if (ViewModel.CanEnterGuidedConnect)
            {
                ViewModel.ShowGuidedConnectCommand.Execute(null);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    informationView.DisplayPopup(bottomBar);
                });
            }
        });
        public bool NonProductionWaterMarkIsVisible => ViewModel.NonProductionWaterMarkIsVisible;

        /// <summary>
        /// In Bilateral mode one mute toggle applies to both sides, right first, then left.
        /// Otherwise only the side reported by the event changes.
        /// </summary>
        private void HandleVolumeMuteStateChanged(object sender, MuteChangedEventArgs e)
        {
            if (e.DisplayMode == DisplayMode.Bilateral)
            {
                SetVolumeMuteState(Side.Right, e.Muted);
                SetVolumeMuteState(Side.Left, e.Muted);
            }
            else
            {
                SetVolumeMuteState(e.Side, e.Muted);
            }
        }

        /// <summary>
        /// Called while the slider is dragged. It hides the connection status and pushes the live
        /// level. HandleVolumeLevelChangeCompleted later reverses these flags.
        /// </summary>
        private void HandleVolumeLevelChanging(object sender, LevelChangedEventArgs e)
        {
            ViewModel.VolumeLevelChanging = true;
            ViewModel.ShowConnectionStatus = false;
            ViewModel.CurrentVolumeLevel = e.Level;
            ViewModel.UpdateConnectionProperties();
        }

        /// <summary>
        /// Same side fan-out as the mute handler: Bilateral writes the level to both sides, and
        /// other modes write only the event's side.
        /// </summary>
        private void HandleVolumeLevelChanged(object sender, LevelChangedEventArgs e)
        {
            if (e.DisplayMode == DisplayMode.Bilateral)
            {
                SetVolumeLevel(Side.Right, e.Level);
                SetVolumeLevel(Side.Left, e.Level);
            }
            else
            {
                SetVolumeLevel(e.Side, e.Level);
            }
        }

        private void HandleStreamingMuteStateChanged(object sender, MuteChangedEventArgs e)
        {
            if (e.DisplayMode == DisplayMode.Bilateral)
            {
                SetStreamingMuteState(Side.Right, e.Muted);
                SetStreamingMuteState(Side.Left, e.Muted);
            }
            else
            {
                SetStreamingMuteState(e.Side, e.Muted);
            }
        }

        private void HandleStreamingLevelChanged(object sender, LevelChangedEventArgs e)
        {
            if (e.DisplayMode == DisplayMode.Bilateral)
            {
                SetStreamingLevel(Side.Right, e.Level);
                SetStreamingLevel(Side.Left, e.Level);
            }
            else
            {
                SetStreamingLevel(e.Side, e.Level);
            }
        }

        /// <summary>
        /// These wrappers forward one side at a time to the ViewModel. Volume mute goes through
        /// UpdateVolumeMuteState, while streaming mute goes through SetStreamingMuteState.
        /// </summary>
        private void SetVolumeLevel(Side side, int volumeLevel)
        {
            ViewModel.SetVolumeLevel(side, volumeLevel);
        }

        private void SetStreamingLevel(Side side, int streamingLevel)
        {
            ViewModel.SetStreamingLevel(side, streamingLevel);
        }

        private void SetVolumeMuteState(Side side, bool muted)
        {
            ViewModel.UpdateVolumeMuteState(side, muted);
        }

        private void SetStreamingMuteState(Side side, bool muted)
        {
            ViewModel.SetStreamingMuteState(side, muted);
        }

        /// <summary>
        /// Stores the mode the user switched to, so later SetDisplayMode calls re-apply that choice
        /// instead of resetting to Bilateral.
        /// </summary>
        private void HandleDisplayModeChanged(object sender, EventArgs e)
        {
            if (sender == volumeLevelControl)
            {
                volumeLevelControlCurrentDisplayMode = volumeLevelControl.Model.CurrentDisplayMode;
            }
            else if (sender == streamingLevelControl)
            {
                streamingLevelControlCurrentDisplayMode = streamingLevelControl.Model.CurrentDisplayMode;
            }
        }

        /// <summary>
        /// Acts only when the volume control raised the event and the streaming control is visible.
        /// It animates the streaming control back to its resting position from an offset that
        /// depends on the status string.
        /// </summary>
        private async void HandleViewLayoutChanged(object sender, string LayoutStatus)
        {
            if (sender == volumeLevelControl && streamingLevelControl.IsVisible)
            {
                if (LayoutStatus == "Expand")
                {
                    // Expand starts the streaming control half the volume control's Y below its
                    // resting spot and transparent, then fades and slides it to zero.
                    streamingLevelControl.TranslationY = volumeLevelControl.Y / 2;
                    streamingLevelControl.Opacity = 0;
                    streamingLevelControl.IsVisible = true;
                    await Task.WhenAll(
                     streamingLevelControl.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION),
                     streamingLevelControl.TranslateTo(0, 0, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION));
                }
                else if (LayoutStatus == "Collapse")
                {
                    // Collapse starts it half its own height above its resting spot and slides it
                    // down to zero.
                    streamingLevelControl.TranslationY = -streamingLevelControl.Height / 2;
                    await Task.WhenAll(
                     streamingLevelControl.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION),
                     streamingLevelControl.TranslateTo(0, 0, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION));
                }
                else
                {
                    // Any status other than Expand or Collapse only makes the streaming control
                    // transparent.
                    streamingLevelControl.Opacity = 0;
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Set first, so a shake loop started by the handlers below finds the view active.
            viewIsActive = true;

            Shell.SetFlyoutBehavior(this, FlyoutBehavior.Flyout);

            // The cast assumes the navigation bar sits directly in a Grid. Raising it puts it
            // above its sibling children in drawing order.
            var parent = (Grid)TopNavigationBar.Parent;
            parent.RaiseChild(TopNavigationBar);

            // Removing before adding leaves exactly one subscription per event, however many times
            // the page appears.
            ViewModel.ProgramSelector.RefreshProgramItemsRequested -= HandleRefreshProgramItemsRequest;
            ViewModel.ProgramSelector.RefreshProgramItemsRequested += HandleRefreshProgramItemsRequest;

            ViewModel.ShakeNotificationRequested -= HandleShakeNotificationRequested;
            ViewModel.ShakeNotificationRequested += HandleShakeNotificationRequested;

            ViewModel.HandleViewAppearing();

            SetVolumeControlEventHandlers();

            ViewModel.SideAvailabilityChanged -= HandleSideAvailabilityChanged;
            ViewModel.SideAvailabilityChanged += HandleSideAvailabilityChanged;

            ViewModel.SetupRfuBadgeIcons();
            RefreshCarouselProgramItems();
            // On appearance the sliders snap to their layout without animation.
            await SetDisplayMode(false);
            DeviceDisplay.KeepScreenOn = false;
            Log.Logger.Verbose($"{nameof(HomeView)} Set value for {nameof(DeviceDisplay.KeepScreenOn)}: {DeviceDisplay.KeepScreenOn}");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The shake loop checks this flag on each cycle and ends once the page is hidden.
            viewIsActive = false;
        }

        /// <summary>
        /// Recomputes the bottom bar height when HasBottomSafeArea changes. For example, a margin
        /// of 10 with a safe area of 34 gives 44, and without a safe area it gives 10.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName is "HasBottomSafeArea")
            {
                BottomBarGridHeight = HasBottomSafeArea ? new GridLength(ViewModel.SafeAreaMargin + BottomSafeAreaHeight) : new GridLength(ViewModel.SafeAreaMargin);
            }
        }

        /// <summary>
        /// Fills a rectangle over the canvas minus the bottom band, then adds the lower half of an
        /// oval centred on that rectangle's bottom edge, giving a downward bulge. Both contours are
        /// filled in one colour.
        /// </summary>
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKCanvas canvas = args.Surface.Canvas;
            float width = canvas.LocalClipBounds.Width;
            float heigth = canvas.LocalClipBounds.Height;

            float arcOriginX = ARCH_ORIGIN;
            float arcOriginY = 0;

            // Example at density 2 on a 400-pixel-tall canvas: the radius is 140 and rectHeigth is
            // 400 − 160 = 240.
            float radius = (float)(ARCH_RADIUS * DeviceDisplay.MainDisplayInfo.Density);
            float rectHeigth = heigth - (float)(ARCH_RECT_HEIGHT * DeviceDisplay.MainDisplayInfo.Density);
            float nextY = arcOriginY + rectHeigth;

            SKPath path = new SKPath();

            path.AddRect(SKRect.Create(arcOriginX, arcOriginY, width, rectHeigth));

            // Continuing that example, the oval spans y 100 to 380 with its centre at 240.
            // Starting at 9 o'clock and sweeping −180 degrees traces the bottom half, which bulges
            // 140 pixels below the rectangle. The oval is widened by radius/2 on each side, so the
            // curve meets the edges outside the canvas.
            path.AddArc(new SKRect(arcOriginX - (radius / 2), rectHeigth - radius, arcOriginX + width + (radius / 2), nextY + radius),
            -180, //startAngle
            -180 // sweepAngle
            );

            SKPaint paint = new SKPaint
            {
                Color = Color.FromHex(ARCH_COLOR).ToSKColor(),
                Style = SKPaintStyle.StrokeAndFill,
                BlendMode = SKBlendMode.SrcOver,
                IsAntialias = true
            };

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Adapter that lets the ViewModel show alerts through this page's DisplayAlert.
        /// </summary>
        private Task<bool> DoDisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertHelper.DoDisplayAlert(DisplayAlert, title, message, accept, cancel);
        }

        private async void HandleCarouselItemLongPress(object sender, EventArgs e)
        {
            var element = (CarouselImage)sender;
            var programItem = element.ModelObject;
            // && binds tighter than ||, so the last condition means both sides are unavailable.
            // Null items, items flagged IsOriginal, and the case with no connected side all skip
            // the delete dialog.
            if (programItem is null || programItem.IsOriginal || !ViewModel.LeftSideAvailable && !ViewModel.RightSideAvailable)
            {
                return;
            }
            confirmationBox = new DeleteDialogBox() { BindingContext = ViewModel, ProgramIdToDelete = programItem.Id };
            await confirmationBox.DisplayPop(element);
        }

        /// <summary>
        /// After selection the layout is re-applied with animation, because the chosen program
        /// decides whether the streaming control is shown.
        /// </summary>
        private async void HandleCarouselItemSelected(object sender, ProgramItem item)
        {
            ViewModel.ProgramSelector.SelectItem(item.Id);
            await SetDisplayMode(true);
        }

        private void HandleRefreshProgramItemsRequest(object sender, EventArgs e)
        {
            RefreshCarouselProgramItems();
        }

        private async void HandleSideAvailabilityChanged(object sender, EventArgs e)
        {
            await SetDisplayMode(true);
        }

        /// <summary>
        /// Handles level changes reported by the ViewModel, not the slider. The control is updated
        /// for that side, and a level of 0 is shown as muted. Side.None is ignored.
        /// </summary>
        private void HandleVolumeLevelChanged(object sender, Side side)
        {
            if (side != Side.None)
            {
                var level = ViewModel.GetVolumeLevel(side);
                volumeLevelControl.SetLevel(side, level);
                volumeLevelControl.SetMutedState(side, level == 0);
            }
        }

        private void HandleStreamingLevelChanged(object sender, Side side)
        {
            if (side != Side.None)
            {
                var level = ViewModel.GetStreamingLevel(side);
                streamingLevelControl.SetLevel(side, level);
                streamingLevelControl.SetMutedState(side, level == 0);
            }
        }
        /// <summary>
        /// Keeps the carousel selection in step with the device's active program, then re-applies
        /// the layout.
        /// </summary>
        private async void HandleDeviceUpdate(object sender, EventArgs args)
        {
            if (ViewModel.ActiveProgram is not null)
            {
                carouselControl.SelectItem(ViewModel.ActiveProgram.Id);
            }
            await SetDisplayMode(true);
        }

        /// <summary>
        /// Picks one of three layouts. With a bilateral connection, each control gets a primary and
        /// a secondary slider and the remembered modes. With only one side available, only the
        /// primary slider is assigned and Unilateral is forced, without changing the remembered
        /// modes. With no side available, both controls are disabled.
        /// </summary>
        private async Task SetDisplayMode(bool animate)
        {
            if (ViewModel.BilateralConnectionEstablished)
            {
                volumeLevelControl.IsEnabled = true;
                streamingLevelControl.IsEnabled = true;

                if (volumeLevelControlCurrentDisplayMode == DisplayMode.None)
                {
                    volumeLevelControlCurrentDisplayMode = DisplayMode.Bilateral;
                }
                if (streamingLevelControlCurrentDisplayMode == DisplayMode.None)
                {
                    streamingLevelControlCurrentDisplayMode = DisplayMode.Bilateral;
                }

                volumeLevelControl.SetSliderSide(ViewModel.PrimaryVolumeSide, SliderType.Primary);
                volumeLevelControl.SetSliderSide(ViewModel.SecondaryVolumeSide, SliderType.Secondary);
                streamingLevelControl.SetSliderSide(ViewModel.PrimaryVolumeSide, SliderType.Primary);
                streamingLevelControl.SetSliderSide(ViewModel.SecondaryVolumeSide, SliderType.Secondary);

                volumeLevelControl.SetSliderEnabled(Side.Left, ViewModel.LeftSideAvailable);
                volumeLevelControl.SetSliderEnabled(Side.Right, ViewModel.RightSideAvailable);
                streamingLevelControl.SetSliderEnabled(Side.Left, ViewModel.LeftSideAvailable);
                streamingLevelControl.SetSliderEnabled(Side.Right, ViewModel.RightSideAvailable);

                // When showing, the streaming control appears before its mode is set. When hiding,
                // it leaves first, and its mode is then set without animation because it is
                // already invisible.
                if (ViewModel.WirelessProgramIsSelected)
                {
                    await volumeLevelControl.SetDisplayMode(volumeLevelControlCurrentDisplayMode, animate);
                    await ShowStreamingLevelControl(animate);
                    await streamingLevelControl.SetDisplayMode(streamingLevelControlCurrentDisplayMode, animate);
                }
                else
                {
                    await HideStreamingLevelControl(animate);
                    await volumeLevelControl.SetDisplayMode(volumeLevelControlCurrentDisplayMode, animate);
                    await streamingLevelControl.SetDisplayMode(streamingLevelControlCurrentDisplayMode, false);
                }
            }
            else if (ViewModel.LeftSideAvailable || ViewModel.RightSideAvailable)
            {
                volumeLevelControl.IsEnabled = true;
                streamingLevelControl.IsEnabled = true;

                volumeLevelControl.SetSliderSide(ViewModel.PrimaryVolumeSide, SliderType.Primary);
                streamingLevelControl.SetSliderSide(ViewModel.PrimaryVolumeSide, SliderType.Primary);

                volumeLevelControl.SetSliderEnabled(Side.Left, ViewModel.LeftSideAvailable);
                volumeLevelControl.SetSliderEnabled(Side.Right, ViewModel.RightSideAvailable);
                streamingLevelControl.SetSliderEnabled(Side.Left, ViewModel.LeftSideAvailable);
                streamingLevelControl.SetSliderEnabled(Side.Right, ViewModel.RightSideAvailable);

                await volumeLevelControl.SetDisplayMode(DisplayMode.Unilateral, animate);
                if (ViewModel.WirelessProgramIsSelected)
                {
                    await ShowStreamingLevelControl(animate);
                    await streamingLevelControl.SetDisplayMode(DisplayMode.Unilateral, animate);
                }
                else
                {
                    await HideStreamingLevelControl(animate);
                }
            }
            else
            {
                volumeLevelControl.IsEnabled = false;
                streamingLevelControl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Does nothing if the control is already visible. When animating, it starts one
        /// volume-control height below and transparent, then slides up while fading in.
        /// </summary>
        private async Task ShowStreamingLevelControl(bool animate)
        {
            if (streamingLevelControl.IsVisible)
            {
                return;
            }

            if (animate)
            {
                streamingLevelControl.TranslationY = volumeLevelControl.Height;
                streamingLevelControl.Opacity = 0;
                streamingLevelControl.IsVisible = true;
                await Task.WhenAll(
                        streamingLevelControl.TranslateTo(0, 0, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION),
                     streamingLevelControl.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION));
            }
            else
            {
                streamingLevelControl.TranslationY = 0;
                streamingLevelControl.IsVisible = true;
            }
        }

        /// <summary>
        /// Reverse of ShowStreamingLevelControl. IsVisible is cleared only after both animations
        /// finish, so the control stays on screen while it slides out.
        /// </summary>
        private async Task HideStreamingLevelControl(bool animate)
        {
            if (!streamingLevelControl.IsVisible)
            {
                return;
            }
            if (animate)
            {
                streamingLevelControl.TranslationY = 0;
                streamingLevelControl.Opacity = 100;
                await Task.WhenAll(
                    streamingLevelControl.TranslateTo(0, volumeLevelControl.Height, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_OUT_ANIMATION),
                    streamingLevelControl.FadeTo(0, FADE_INTERVAL_IN_MS, EASING_OUT_ANIMATION));
                streamingLevelControl.IsVisible = false;
            }
            else
            {
                streamingLevelControl.TranslationY = volumeLevelControl.Height;
                streamingLevelControl.IsVisible = false;
            }
        }

        /// <summary>
        /// Waits FADE_INTERVAL_IN_MS (300 ms), then undoes the flags set by
        /// HandleVolumeLevelChanging and stores the final level.
        /// </summary>
        private async void HandleVolumeLevelChangeCompleted(object sender, int volumeLevel)
        {
            await Task.Delay(FADE_INTERVAL_IN_MS);
            ViewModel.VolumeLevelChanging = false;
            ViewModel.ShowConnectionStatus = true;
            ViewModel.CurrentVolumeLevel = volumeLevel;
            ViewModel.UpdateConnectionProperties();
        }

        /// <summary>
        /// Only toggles the button's checked state and swaps its image. No ViewModel call is made
        /// here.
        /// </summary>
        private void HandleStreamingButtonClick(object sender, EventArgs e)
        {
            var btn = (SelectableImage)sender;
            btn.IsChecked = !btn.IsChecked;
            btn.Source = btn.IsChecked ? "stop_streaming" : "start_streaming";
        }

        /// <summary>
        /// Clears the data source and selection before rebuilding, so stale items and selections do
        /// not survive. An open delete dialog is closed because its program may no longer be
        /// listed.
        /// </summary>
        private void RefreshCarouselProgramItems()
        {
            carouselControl.ClearItemsFromDataSource();
            carouselControl.ClearSelection();
            if (confirmationBox is not null)
            {
                confirmationBox.IsOpen = false;
            }
            // Each carousel item keeps the selector item as ModelObject, which
            // HandleCarouselItemLongPress reads back.
            var carouselItems = ViewModel.ProgramSelector.ProgramItems.Select(programSelectorProgramItem =>
            {
                return new CarouselItem(programSelectorProgramItem.Id, programSelectorProgramItem.IconPathDefault, programSelectorProgramItem.IconPathSelected)
                {
                    ModelObject = programSelectorProgramItem
                };
            }).ToList();
            carouselControl.SetDataSource(carouselItems);
            // The active program is reselected after the selectable flag is set.
            carouselControl.ItemsSelectable = ViewModel.ProgramSelectionEnabled;
            if (ViewModel.ActiveProgram is not null)
            {
                carouselControl.SelectItem(ViewModel.ActiveProgram.Id);
            }
        }

        private async Task HandleShakeNotificationRequested()
        {
            await StartShakeNotificationIfNeeded();
        }

        /// <summary>
        /// The guard flag is set inside the loop, and nothing is awaited between the check and the
        /// first assignment, so only one loop can be running. Each cycle shakes the icon through
        /// ±15, ±10 and ±5 and back to 0, then waits REPEAT_ANIMATION_DELAY.
        /// </summary>
        private async Task StartShakeNotificationIfNeeded()
        {
            if (!isNotifyingConnectionIssues)
            {
                // Ends when notifications are turned off (for example by ShowInformationView) or
                // when the page disappears.
                while (ViewModel.NotifyOnConnectionOrLowBatteryLevelIssues && viewIsActive)
                {
                    try
                    {
                        isNotifyingConnectionIssues = true;
                        await infoIcon.TranslateTo(-15, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(15, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(-10, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(+10, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(-5, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(+5, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await infoIcon.TranslateTo(0, 0, ANIMATION_LENGTH, Easing.BounceOut);
                        await Task.Delay(REPEAT_ANIMATION_DELAY);
                    }
                    catch (Exception e)
                    {
                        // A failed animation is reported with the flattened exception attached,
                        // and the loop stops instead of retrying.
                        exceptionTrackingService.TrackException(e, new Dictionary<string, string>
                    {
                        {
                            $"Failed to start the shake notification: " ,
                            e.Message ?? ""
                        },
                        {
                            $"Where", "HomeView: StartShakeNotificationIfNeeded"
                        }
                    }, ErrorAttachmentLog.AttachmentWithText(e.FlattenException(), "Exception.txt"));
                        break;
                    }
                }
                // Reset after every exit path, so a later request can start a new loop.
                isNotifyingConnectionIssues = false;
            }
        }

        /// <summary>
        /// Builds a list cell: a bold label bound to Name inside a borderless, translucent white
        /// frame. Its font is 16 on iOS, 14 on Android, and the default on other platforms.
        /// </summary>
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
