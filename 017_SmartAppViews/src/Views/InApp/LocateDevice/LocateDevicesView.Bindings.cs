/*
 * Connects a device-locating page to its view model. The constructor builds the XAML controls,
 * then binds control properties to view-model property paths. When the page is navigated to, it
 * passes the measured width of the progress bar's parent to the view model.
 */
namespace SmartApp.Views.Views.InApp.LocateDevice;

using System;
using SmartApp.Core.Extensions;
using SmartApp.ViewModel.InApp.LocateDevice;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LocateDevicesView : ViewBase<LocateDevicesViewModel>
{
    /// <summary>
    /// Both timestamps are set to the current time during construction.
    /// </summary>
    private DateTime firstCheck;
    private DateTime secondCheck;

    public LocateDevicesView()
    {
        this.firstCheck = DateTime.Now;
        this.secondCheck = DateTime.Now;
        // InitializeComponent must run before SetBindings, because it creates the named controls
        // that SetBindings reaches with null-forgiving operators.
        this.InitializeComponent();
        this.SetBindings();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Width is read at navigation time rather than in the constructor, since a Xamarin.Forms
        // element reports a Width of -1 until it has been laid out.
        this.ViewModel!.AdvancedProgressBarWidth = this.bilateralProgressBarParent!.Width;
    }

    private void SetBindings()
    {
        // Paths are resolved against the page's BindingContext. A path that does not resolve
        // raises no exception; the target just keeps its current value.
        this.LocateRSSTop!.SetBinding(this.LocateRSSTop!.Def(), "LocateRSSTopToolTip");

        // Dotted paths go through LevelViewModel, so these bindings update when LevelViewModel
        // itself is replaced as well as when the sub-property changes.
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.IsBilateral");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.DeviceLeftConnected");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.DeviceRightConnected");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.GettingCloserText");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.RssiLevelLeft");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.RssiLevelRight");
        this.headerIcon!.SetBinding(this.headerIcon!.Def(), "LevelViewModel.GettingFartherAwayText");

        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.IsBilateral");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.DeviceLeftConnected");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.DeviceRightConnected");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.GettingCloserText");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.DeviceLeftConnected");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.RssiLevelLeft");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.DeviceLeftConnected");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.RssiLevelRight");
        this.headerIconUnilateral!.SetBinding(this.headerIconUnilateral!.Def(), "LevelViewModel.GettingFartherAwayText");

        this.LocateRSSBottom!.SetBinding(this.LocateRSSBottom!.Def(), "LocateRSSBottomToolTip");

        // Tapping the button executes the view model's ShowDeviceOnMapCommand, and the Button
        // enables or disables itself from that command's CanExecute.
        this.TooltipButton!.SetBinding(Button.CommandProperty, "ShowDeviceOnMapCommand");
        this.TooltipButton!.SetBinding(this.TooltipButton!.Def(), "CanShowMapView");
    }
}
