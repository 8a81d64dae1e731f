/*
 * Connects the home view's volume and streaming level controls, and its view model, to the
 * handlers in this partial class. Each subscription is removed before it is added, so repeated
 * calls leave exactly one copy of each handler rather than stacking duplicates. The two controls
 * share the handlers for display mode, layout, changing and completed events, and differ only in
 * their level and mute handlers.
 */
using Microsoft.AppCenter.Analytics;
using SmartApp.Core;
using SmartApp.Views.Controls.Enumerations;
using Syncfusion.XForms.Buttons;
using SmartApp.ViewModel.InApp.Home;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.Home
{
    public partial class HomeView : ViewBase<HomeViewModel>
    {
        /// <summary>
        /// This method Set all event handlers to "null" to make sure there are no multiple registering of event handlers. Register all event handlers.
        /// </summary>
        private void SetVolumeControlEventHandlers()
        {
            // Stores each control's display mode, as it is when wiring happens, in fields that the
            // rest of the class can read.
            volumeLevelControlCurrentDisplayMode = this.volumeLevelControl.Model.CurrentDisplayMode;
            streamingLevelControlCurrentDisplayMode = this.streamingLevelControl.Model.CurrentDisplayMode;

            // Unregister event handling for the control and view model.
            this.volumeLevelControl.Model.DisplayModeChanged -= this.HandleDisplayModeChanged;
            // In C#, removing a handler that was never added does nothing, so the first call is
            // harmless as well.
            this.volumeLevelControl.Model.LevelChanged -= this.HandleVolumeLevelChanged;
            this.volumeLevelControl.Model.MuteChanged -= this.HandleVolumeMuteStateChanged;
            this.volumeLevelControl.Model.ViewLayoutChanged -= this.HandleViewLayoutChanged;
            this.volumeLevelControl.Model.VolumeChanging -= this.HandleVolumeLevelChanging;
            this.volumeLevelControl.Model.VolumeChangeCompleted -= this.HandleVolumeLevelChangeCompleted;

            // Unregister event handling for the control and view model.
            this.streamingLevelControl.Model.DisplayModeChanged -= this.HandleDisplayModeChanged;
            // Level and mute events from the streaming control go to streaming-specific handlers.
            // Its other four events reach the same handlers as the volume control.
            this.streamingLevelControl.Model.LevelChanged -= this.HandleStreamingLevelChanged;
            this.streamingLevelControl.Model.MuteChanged -= this.HandleStreamingMuteStateChanged;
            this.streamingLevelControl.Model.ViewLayoutChanged -= this.HandleViewLayoutChanged;
            this.streamingLevelControl.Model.VolumeChanging -= this.HandleVolumeLevelChanging;
            this.streamingLevelControl.Model.VolumeChangeCompleted -= this.HandleVolumeLevelChangeCompleted;

            // Register event handling for the control and view model.
            this.volumeLevelControl.Model.DisplayModeChanged += this.HandleDisplayModeChanged;
            this.volumeLevelControl.Model.LevelChanged += this.HandleVolumeLevelChanged;
            this.volumeLevelControl.Model.MuteChanged += this.HandleVolumeMuteStateChanged;
            this.volumeLevelControl.Model.ViewLayoutChanged += this.HandleViewLayoutChanged;
            this.volumeLevelControl.Model.VolumeChanging += this.HandleVolumeLevelChanging;
            this.volumeLevelControl.Model.VolumeChangeCompleted += this.HandleVolumeLevelChangeCompleted;

            // Register event handling for the control and view model.
            this.streamingLevelControl.Model.DisplayModeChanged += this.HandleDisplayModeChanged;
            this.streamingLevelControl.Model.LevelChanged += this.HandleStreamingLevelChanged;
            this.streamingLevelControl.Model.MuteChanged += this.HandleStreamingMuteStateChanged;
            this.streamingLevelControl.Model.ViewLayoutChanged += this.HandleViewLayoutChanged;
            this.streamingLevelControl.Model.VolumeChanging += this.HandleVolumeLevelChanging;
            this.streamingLevelControl.Model.VolumeChangeCompleted += this.HandleVolumeLevelChangeCompleted;

            // This is the same handler the volume control's LevelChanged uses, so level changes
            // from the control and from the view model go through one path.
            this.ViewModel.VolumeLevelChanged -= this.HandleVolumeLevelChanged;
            this.ViewModel.VolumeLevelChanged += this.HandleVolumeLevelChanged;

            this.ViewModel.StreamingLevelChanged -= this.HandleStreamingLevelChanged;
            this.ViewModel.StreamingLevelChanged += this.HandleStreamingLevelChanged;

            // The same remove-then-add order applies, so device updates are handled once per
            // event.
            this.ViewModel.DeviceUpdated -= this.HandleDeviceUpdate;
            this.ViewModel.DeviceUpdated += this.HandleDeviceUpdate;
        }
    }
}
