/*
 * Presents one or two volume sliders, each tied to a side, with a mute button per slider and a
 * button that expands or collapses the second slider's row. Callers place the sliders with
 * SetSliderSide, then push levels, mute state, enabled state and display mode in by side, while
 * the slider and button handlers report user changes out through the shared VolumeControlModel.
 * Both slider paths run through one clamp so a user-set level stays at or above 1. Programmatic
 * value writes detach the ValueChanging handler, so they never echo back into the model.
 * ControlType picks the icon tint and is copied into the model.
 */
using SmartApp.Core;
using SmartApp.Views.Controls.Enumerations;
using SmartApp.Views.Models;
using System;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SfRangeSlider = Syncfusion.SfRangeSlider.XForms.SfRangeSlider;

namespace SmartApp.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumeControl : ContentView
    {
        /// <summary>
        /// Fade duration for side images and the secondary grid; it is longer than the 200 ms move,
        /// so a fade ends after the slide it runs with.
        /// </summary>
        private const int FADE_INTERVAL_IN_MS = 300;
        private const int EXPAND_COLLAPSE_INTERVAL_IN_MS = 200;

        /// <summary>
        /// Lowest level a user can leave a slider at: a drag or tap that lands at 0.4 is snapped to
        /// 1 before the model hears of it.
        /// </summary>
        private const int MINIMUM_USER_SETTABLE_SLIDER_VALUE = 1;

        private static readonly Easing EASING_IN_ANIMATION = Easing.CubicIn;
        private static readonly Easing EASING_OUT_ANIMATION = Easing.CubicOut;

        /// <summary>
        /// Bindable string whose change callback refreshes both mute icons and the tint; it
        /// defaults to the empty string, which matches no tint case.
        /// </summary>
        public static readonly BindableProperty ControlTypeProperty = BindableProperty.Create(
            nameof(ControlType),
            typeof(string),
            typeof(VolumeControl),
            string.Empty,
            BindingMode.OneWay,
            null,
            ControlTypePropertyChanged
            );

        /// <summary>
        /// Both fields start at the enum's default value, so until SetSliderSide runs for each
        /// slider they compare equal, and every side-based method then takes the primary branch.
        /// </summary>
        Side primarySliderSide;
        Side secondarySliderSide;

        static void ControlTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Copies the new value into the model and then re-runs the icon swaps and tint, which
            // depend on it.
            VolumeControl control = (VolumeControl)bindable;
            control.ControlType = newValue.ToString();
            control.Model.ControlType = control.ControlType;
            control.HandlePrimaryButtonImageSourceChange();
            control.HandleSecondaryButtonImageSourceChange();
            control.HandleImageTintColor(control);
        }

        public VolumeControl()
        {
            InitializeComponent();

            // The mode starts as None, so the first SetDisplayMode call with a real mode differs
            // from it and always runs its layout steps.
            Model = new VolumeControlModel
            {
                CurrentDisplayMode = DisplayMode.None,
                ControlType = ControlType
            };

            // The expand button stays hidden until a bilateral mode or the "Streaming" type shows
            // it.
            expandCollapseButton.IsVisible = false;

            // Bindings in the XAML resolve against the control itself, so they reach Model and
            // ControlType through it.
            BindingContext = this;
            expandCollapseButton.TranslateTo(0, gridPrimary.Height / 2, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION);
        }

        public VolumeControlModel Model { get; }
        public string ControlType
        {
            // Reads back through the bindable property rather than a field, so the value set in
            // the change callback is the one returned.
            get => GetValue(ControlTypeProperty).ToString();
            set => SetValue(ControlTypeProperty, value);
        }

        /// <summary>
        /// Looks the side up against the stored slider sides; a side matching neither slider is
        /// ignored, and the write skips ValueChanging, so the model is not told.
        /// </summary>
        public void SetLevel(Side side, int level)
        {
            if (side == primarySliderSide)
            {
                ChangeSliderValueSilently(primarySlider, level);
            }
            else if (side == secondarySliderSide)
            {
                ChangeSliderValueSilently(secondarySlider, level);
            }
        }

        /// <summary>
        /// Sets the checked state directly rather than through the click handler, so the model is
        /// not told; only the icon swap animation runs.
        /// </summary>
        public void SetMutedState(Side side, bool muted)
        {
            if (side == primarySliderSide)
            {
                primaryMuteButton.IsChecked = muted;
                HandlePrimaryButtonImageSourceChange();
            }
            else if (side == secondarySliderSide)
            {
                secondaryMuteButton.IsChecked = muted;
                HandleSecondaryButtonImageSourceChange();
            }
        }

        /// <summary>
        /// Records which side each slider controls and shows a matching side icon; a side value
        /// other than RIGHT or LEFT still updates the stored side but leaves the icon unchanged.
        /// </summary>
        public void SetSliderSide(Side side, SliderType sliderType)
        {
            switch (sliderType)
            {
                case SliderType.Primary:
                    primarySliderSide = side;

                    switch (side)
                    {
                        case Side.RIGHT:
                            primarySideImage.Source = "right_side";
                            break;
                        case Side.LEFT:
                            primarySideImage.Source = "left_side";
                            break;
                    }

                    break;

                case SliderType.Secondary:
                    secondarySliderSide = side;

                    switch (side)
                    {
                        case Side.RIGHT:
                            secondarySideImage.Source = "right_side";
                            break;
                        case Side.LEFT:
                            secondarySideImage.Source = "left_side";
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Disabling dims the target to 20% opacity and enabling restores full opacity; the primary
        /// branch returns at once, so one call never changes both sliders.
        /// </summary>
        public void SetSliderEnabled(Side side, bool enabled)
        {
            if (side == primarySliderSide)
            {
                primarySlider.IsEnabled = enabled;
                gridPrimary.IsEnabled = enabled;
                primarySlider.Opacity = enabled ? 1 : 0.2;
                return;
            }
            else if (side == secondarySliderSide)
            {
                secondarySlider.IsEnabled = enabled;
                gridSecondary.IsEnabled = enabled;
                gridSecondary.Opacity = enabled ? 1 : 0.2;
            }
        }

        /// <summary>
        /// Does nothing when the requested mode is already current, so repeated calls with the same
        /// mode are cheap.
        /// </summary>
        public async Task SetDisplayMode(DisplayMode displayMode, bool animate)
        {
            if (Model.CurrentDisplayMode != displayMode)
            {
                // Side images are hidden for every change and shown again only on the move into
                // BilateralExpanded.
                primarySideImage.IsVisible = false;
                secondarySideImage.IsVisible = false;
                switch (displayMode)
                {
                    case DisplayMode.Unilateral:
                        // The second row is collapsed only when leaving the expanded state;
                        // Unilateral also hides the expand button.
                        if (Model.CurrentDisplayMode == DisplayMode.BilateralExpanded)
                        {
                            await CollapseSecondaryGrid(animate);
                        }

                        expandCollapseButton.IsVisible = false;
                        break;

                    case DisplayMode.Bilateral:
                        if (Model.CurrentDisplayMode == DisplayMode.BilateralExpanded)
                        {
                            await CollapseSecondaryGrid(animate);
                        }

                        expandCollapseButton.IsVisible = true;
                        // Entering plain Bilateral resets the button to unchecked with the expand
                        // icon, so the translation is 0 and the button returns to its resting
                        // position.
                        expandCollapseButton.IsChecked = false;
                        expandCollapseButton.Source =
                            expandCollapseButton.IsChecked ?
                            "collapse_volume" : "expand_volume";

                        double translation = (expandCollapseButton.IsChecked) ?
                        gridPrimary.Height / 2 : 0;
                        expandCollapseButton.TranslationY = -translation;
                        break;

                    case DisplayMode.BilateralExpanded:
                        // Only a move from Unilateral or Bilateral expands the second row; a move
                        // from None just enables the button without expanding.
                        if (Model.CurrentDisplayMode == DisplayMode.Unilateral ||
                            Model.CurrentDisplayMode == DisplayMode.Bilateral)
                        {
                            primarySideImage.Opacity = 0;
                            secondarySideImage.Opacity = 0;
                            primarySideImage.IsVisible = true;
                            secondarySideImage.IsVisible = true;

                            expandCollapseButton.IsVisible = true;

                            // The row slide and both side-image fades run together, and the next
                            // steps wait for all of them.
                            await Task.WhenAll(
                                ExpandSecondaryGrid(animate),
                                primarySideImage.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION),
                                secondarySideImage.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION)
                                );

                            expandCollapseButton.IsChecked = true;
                            // Re-applies each slider's current enabled state so the dimmed or full
                            // opacity is correct once the second row is visible again.
                            SetSliderEnabled(primarySliderSide, primarySlider.IsEnabled);
                            SetSliderEnabled(secondarySliderSide, secondarySlider.IsEnabled);
                        }

                        expandCollapseButton.IsEnabled = true;
                        break;
                }

                // The new mode is recorded only after the awaited animations finish, so a call
                // made while they run still compares against the previous mode.
                Model.CurrentDisplayMode = displayMode;
            }
        }

        async void HandleExpandCollapseButtonClicked(object sender, EventArgs e)
        {
            // Checked means expanded, so this toggle decides the target mode and the icon below.
            expandCollapseButton.IsChecked = !expandCollapseButton.IsChecked;

            // The button stays disabled until all animations below finish, so a second tap cannot
            // start a competing change.
            expandCollapseButton.IsEnabled = false;

            DisplayMode mode = expandCollapseButton.IsChecked ? DisplayMode.BilateralExpanded : DisplayMode.Bilateral;

            // Expanding lifts the button by half the primary grid's height (a 120-unit grid gives
            // 60 upward); collapsing returns it to 0.
            double displacement = (expandCollapseButton.IsChecked) ?
                gridPrimary.Height / 2 : 0;

            // The button shrinks and fades out over 200 ms before its icon changes, so the swap
            // happens while it is invisible.
            await Task.WhenAll(
                expandCollapseButton.FadeTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                expandCollapseButton.ScaleTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinOut)
                );

            expandCollapseButton.Source =
                expandCollapseButton.IsChecked ?
                "collapse_volume" : "expand_volume";

            // The mode change runs alongside the button growing back in and moving to its new
            // height.
            await Task.WhenAll(
                SetDisplayMode(mode, true),
                expandCollapseButton.FadeTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                expandCollapseButton.ScaleTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinIn),
                expandCollapseButton.TranslateTo(0, -displacement, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION)
                );

            expandCollapseButton.IsEnabled = true;
        }

        void HandleSliderDragStarted(object sender, Syncfusion.SfRangeSlider.XForms.DragThumbEventArgs e)
        {
            // The handlers tell the sliders apart by StyleId, so these strings must match the
            // XAML; a slider with any other StyleId is ignored.
            switch (((SfRangeSlider)sender).StyleId)
            {
                case "primarySlider":
                    Model.PrimarySliderDragged = true;
                    break;
                case "secondarySlider":
                    Model.SecondarySliderDragged = true;
                    break;
            }
        }

        void HandleSliderDragCompleted(object sender, Syncfusion.SfRangeSlider.XForms.DragThumbEventArgs e)
        {
            // At the end of a drag, the level is clamped and then reported both as the side's
            // level and as a completed volume change; the int cast truncates, so 3.7 is sent as 3.
            switch (((SfRangeSlider)sender).StyleId)
            {
                case "primarySlider":
                    {
                        Model.PrimarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(primarySlider);
                        Model.HandleLevelChanged(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                        Model.HandleVolumeChangeCompleted((int)primarySlider.Value);
                        break;
                    }
                case "secondarySlider":
                    {
                        Model.SecondarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(secondarySlider);
                        Model.HandleLevelChanged(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                        Model.HandleVolumeChangeCompleted((int)secondarySlider.Value);
                        break;
                    }
            }
        }

        void HandleSliderValueChanging(object sender, Syncfusion.SfRangeSlider.XForms.ValueEventArgs e)
        {
            switch (((SfRangeSlider)sender).StyleId)
            {
                case "primarySlider":
                    {
                        // A change that is not a drag, such as a tap on the track, is clamped and
                        // reported as a level at once.
                        if (!Model.PrimarySliderDragged)
                        {
                            CheckSliderBoundariesAndCorrectIfNeeded(primarySlider);
                            Model.HandleLevelChanged(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                        }
                        else
                        {
                            // During a drag, only values below the minimum are corrected and
                            // reported; the other steps are sent to the model through
                            // HandleVolumeChanging below, and the final level is reported when the
                            // drag completes.
                            if (e.Value < MINIMUM_USER_SETTABLE_SLIDER_VALUE)
                            {
                                ChangeSliderValueSilently(primarySlider, MINIMUM_USER_SETTABLE_SLIDER_VALUE);
                                Model.HandleLevelChanged(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                            }
                        }

                        // Every value change, dragged or not, ends with a volume-changing report
                        // carrying the current, possibly corrected, value.
                        Model.HandleVolumeChanging(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                        break;
                    }
                case "secondarySlider":
                    {
                        if (!Model.SecondarySliderDragged)
                        {
                            CheckSliderBoundariesAndCorrectIfNeeded(secondarySlider);
                            Model.HandleLevelChanged(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                        }
                        else
                        {
                            if (e.Value < MINIMUM_USER_SETTABLE_SLIDER_VALUE)
                            {
                                ChangeSliderValueSilently(secondarySlider, MINIMUM_USER_SETTABLE_SLIDER_VALUE);
                                Model.HandleLevelChanged(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                            }
                        }

                        Model.HandleVolumeChanging(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                        break;
                    }
            }
        }

        /// <summary>
        /// Thumb release does the same work as drag completion, so the model gets a final level and
        /// completion from either path.
        /// </summary>
        void HandleSliderThumbTouchUp(object sender, Syncfusion.SfRangeSlider.XForms.DragThumbEventArgs e)
        {
            switch (((SfRangeSlider)sender).StyleId)
            {
                case "primarySlider":
                    {
                        Model.PrimarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(primarySlider);
                        Model.HandleLevelChanged(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                        Model.HandleVolumeChangeCompleted((int)primarySlider.Value);
                        break;
                    }
                case "secondarySlider":
                    {
                        Model.SecondarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(secondarySlider);
                        Model.HandleLevelChanged(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                        Model.HandleVolumeChangeCompleted((int)secondarySlider.Value);
                        break;
                    }
            }
        }

        /// <summary>
        /// Touching the thumb clears the drag flag and reports the current volume as changing, but
        /// sends no level or completion.
        /// </summary>
        void HandleSliderThumbTouchDown(object sender, Syncfusion.SfRangeSlider.XForms.DragThumbEventArgs e)
        {
            switch (((SfRangeSlider)sender).StyleId)
            {
                case "primarySlider":
                    {
                        Model.PrimarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(primarySlider);
                        Model.HandleVolumeChanging(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                        break;
                    }
                case "secondarySlider":
                    {
                        Model.SecondarySliderDragged = false;
                        CheckSliderBoundariesAndCorrectIfNeeded(secondarySlider);
                        Model.HandleVolumeChanging(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                        break;
                    }
            }
        }

        /// <summary>
        /// IsChecked true means muted, matching the icon choice and SetMutedState.
        /// </summary>
        void HandlePrimaryMuteButtonClicked(object sender, EventArgs e)
        {
            bool oldMuteState = primaryMuteButton.IsChecked;
            primaryMuteButton.IsChecked = !oldMuteState;

            Model.HandleMuteChanged(primarySliderSide, SliderType.Primary, primaryMuteButton.IsChecked);
            HandlePrimaryButtonImageSourceChange();

            // Only a switch from unmuted to muted also sends the slider's current value as a
            // changing and completed volume; unmuting sends just the mute change.
            if (!oldMuteState)
            {
                Model.HandleVolumeChanging(primarySliderSide, SliderType.Primary, (int)primarySlider.Value);
                Model.HandleVolumeChangeCompleted((int)primarySlider.Value);
            }
        }

        /// <summary>
        /// Runs as fire-and-forget: callers do not wait, so the icon swap finishes up to 400 ms
        /// after the call returns.
        /// </summary>
        async void HandlePrimaryButtonImageSourceChange()
        {
            await Task.WhenAll(
                primaryMuteButton.FadeTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                primaryMuteButton.ScaleTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinIn)
                );

            // The icon is picked from the checked state at swap time, after the fade-out, so a
            // state change during the fade-out still shows up in the icon.
            primaryMuteButton.Source = primaryMuteButton.IsChecked ? Model.MutedImage : Model.UnMutedImage;

            await Task.WhenAll(
                primaryMuteButton.FadeTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                primaryMuteButton.ScaleTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinOut)
                );
        }

        /// <summary>
        /// Mirror of the primary mute handler for the secondary slider and button.
        /// </summary>
        void HandleSecondaryMuteButtonClicked(object sender, EventArgs e)
        {
            bool oldMuteState = secondaryMuteButton.IsChecked;
            secondaryMuteButton.IsChecked = !oldMuteState;

            Model.HandleMuteChanged(secondarySliderSide, SliderType.Secondary, secondaryMuteButton.IsChecked);
            HandleSecondaryButtonImageSourceChange();

            if (!oldMuteState)
            {
                Model.HandleVolumeChanging(secondarySliderSide, SliderType.Secondary, (int)secondarySlider.Value);
                Model.HandleVolumeChangeCompleted((int)secondarySlider.Value);
            }
        }

        /// <summary>
        /// Same fade-out, swap and fade-in sequence as the primary icon, applied to the secondary
        /// mute button.
        /// </summary>
        async void HandleSecondaryButtonImageSourceChange()
        {
            await Task.WhenAll(
                secondaryMuteButton.FadeTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                secondaryMuteButton.ScaleTo(0, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinIn)
                );

            secondaryMuteButton.Source = secondaryMuteButton.IsChecked ? Model.MutedImage : Model.UnMutedImage;
            await Task.WhenAll(
                secondaryMuteButton.FadeTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.Linear),
                secondaryMuteButton.ScaleTo(1, EXPAND_COLLAPSE_INTERVAL_IN_MS, Easing.SinOut)
                );
        }

        void HandleImageTintColor(VolumeControl control)
        {
            // "Volume" and "Wireless" give black icons and "Streaming" white ones, and "Streaming"
            // also makes the expand button visible; any other value leaves tints unchanged.
            switch (ControlType)
            {
                case "Volume":
                case "Wireless":
                    {
                        IconTintColorEffect.SetTintColor(control.expandCollapseButton, Color.FromHex("#000000"));
                        IconTintColorEffect.SetTintColor(control.primaryMuteButton, Color.FromHex("#000000"));
                        IconTintColorEffect.SetTintColor(control.secondaryMuteButton, Color.FromHex("#000000"));
                        break;
                    }
                case "Streaming":
                    {
                        expandCollapseButton.IsVisible = true;
                        IconTintColorEffect.SetTintColor(control.expandCollapseButton, Color.FromHex("#FFFFFF"));
                        IconTintColorEffect.SetTintColor(control.primaryMuteButton, Color.FromHex("#FFFFFF"));
                        IconTintColorEffect.SetTintColor(control.secondaryMuteButton, Color.FromHex("#FFFFFF"));
                        break;
                    }
            }
        }

        /// <summary>
        /// Values below the minimum are raised to it; values already valid are left alone except on
        /// iOS.
        /// </summary>
        void CheckSliderBoundariesAndCorrectIfNeeded(Syncfusion.SfRangeSlider.XForms.SfRangeSlider slider)
        {
            if (slider.Value < MINIMUM_USER_SETTABLE_SLIDER_VALUE)
            {
                ChangeSliderValueSilently(slider, MINIMUM_USER_SETTABLE_SLIDER_VALUE);
            }
            else
            {
                // On iOS the value is written as 0 and then back to the saved value, so the
                // property changes twice and the slider is set again to the same number; neither
                // write raises ValueChanging.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    double lastSliderValue = slider.Value;

                    ChangeSliderValueSilently(slider, 0);
                    ChangeSliderValueSilently(slider, lastSliderValue);
                }
            }
        }

        /// <summary>
        /// The handler is detached for the write and attached again after it, so a programmatic
        /// value does not re-enter HandleSliderValueChanging; a slider that is neither known slider
        /// is not written.
        /// </summary>
        void ChangeSliderValueSilently(Syncfusion.SfRangeSlider.XForms.SfRangeSlider slider, double value)
        {
            if (slider == primarySlider)
            {
                primarySlider.ValueChanging -= HandleSliderValueChanging;
                slider.Value = value;
                primarySlider.ValueChanging += HandleSliderValueChanging;
            }
            else if (slider == secondarySlider)
            {
                secondarySlider.ValueChanging -= HandleSliderValueChanging;
                slider.Value = value;
                secondarySlider.ValueChanging += HandleSliderValueChanging;
            }
        }

        async Task ExpandSecondaryGrid(bool animate)
        {
            // Two equal star rows give each grid half of the container height.
            container.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(45, GridUnitType.Star) },
                new RowDefinition {Height = new GridLength(45, GridUnitType.Star) }
            };

            if (animate)
            {
                // When animated, the second grid starts one primary-grid height lower and
                // transparent, then slides up to its place and fades in.
                gridSecondary.TranslationY = gridPrimary.Height;
                gridSecondary.Opacity = 0;
                gridSecondary.IsVisible = true;
                await Task.WhenAll(
                    gridSecondary.TranslateTo(0, 0, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_IN_ANIMATION),
                    gridSecondary.FadeTo(100, FADE_INTERVAL_IN_MS, EASING_IN_ANIMATION)
                    );
            }
            else
            {
                gridSecondary.TranslationY = 0;
                gridSecondary.IsVisible = true;
            }

            // The model is told of the layout change only after any animation has finished.
            Model.HandleViewLayoutChanged("Expand");
        }

        async Task CollapseSecondaryGrid(bool animate)
        {
            if (animate)
            {
                gridSecondary.TranslationY = 0;
                gridSecondary.Opacity = 100;
                // Slides down by the primary grid's height less 10 while fading out, and only then
                // hides the grid.
                await Task.WhenAll(
                         gridSecondary.TranslateTo(0, gridPrimary.Height - 10, EXPAND_COLLAPSE_INTERVAL_IN_MS, EASING_OUT_ANIMATION),
                         gridSecondary.FadeTo(0, FADE_INTERVAL_IN_MS, EASING_OUT_ANIMATION)
                         );
                gridSecondary.IsVisible = false;
            }
            else
            {
                gridSecondary.TranslationY = gridPrimary.Height - 10;
                gridSecondary.IsVisible = false;
            }

            // The first row drops to zero height and the second star row takes all of the
            // container.
            container.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = new GridLength(0, GridUnitType.Absolute)},
                new RowDefinition {Height = new GridLength(45, GridUnitType.Star) }
            };

            Model.HandleViewLayoutChanged("Collapse");
        }
    }
}
