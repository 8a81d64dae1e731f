using System;
using SmartApp.Core;
using SmartApp.Views.Controls;
using SmartApp.Views.Controls.Enumerations;
using SmartApp.Views.Controls.Events;

namespace SmartApp.Views.Models
{
    /// <summary>
    /// The state of a volume control and the events it raises; the events come from the control that owns the model
    /// (the home view tells its volume and streaming controls apart by the sender).
    /// </summary>
    public class VolumeControlModel
    {
        private DisplayMode currentDisplayMode;

        public event EventHandler DisplayModeChanged;

        public event EventHandler<LevelChangedEventArgs> LevelChanged;

        public event EventHandler<LevelChangedEventArgs> VolumeChanging;

        public event EventHandler<MuteChangedEventArgs> MuteChanged;

        public event EventHandler<string> ViewLayoutChanged;

        public event EventHandler<int> VolumeChangeCompleted;

        public VolumeControl Control { get; set; }

        public string ControlType { get; set; }

        public bool PrimarySliderDragged { get; set; }

        public bool SecondarySliderDragged { get; set; }

        /// <summary>
        /// Any ControlType other than "Streaming", including null, gets the volume images.
        /// </summary>
        public string MutedImage => ControlType == "Streaming" ? "stream_muted" : "volume_muted";

        public string UnMutedImage => ControlType == "Streaming" ? "stream_unmuted" : "volume_unmuted";

        public DisplayMode CurrentDisplayMode
        {
            get => currentDisplayMode;
            set
            {
                // Only a real change counts, so setting the same mode again never raises the
                // event.
                if (currentDisplayMode != value)
                {
                    currentDisplayMode = value;
                    // The home view keeps the bilateral mode reported here (collapsed or expanded) to show again once
                    // both sides are there; a unilateral spell (one side connected first) is not reported, or it
                    // would be kept and shown when the second side comes.
                    if (value == DisplayMode.Bilateral || value == DisplayMode.BilateralExpanded)
                    {
                        DisplayModeChanged?.Invoke(Sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// This falls back to the model when no control is set, so handlers always get a non-null
        /// sender.
        /// </summary>
        private object Sender => (object)Control ?? this;

        public void HandleLevelChanged(Side side, SliderType sliderType, int level)
        {
            // Each event carries the display mode at the moment it is raised, so handlers need not
            // read the model back.
            LevelChanged?.Invoke(Sender, new LevelChangedEventArgs(side, sliderType, CurrentDisplayMode, level));
        }

        public void HandleVolumeChanging(Side side, SliderType sliderType, int level)
        {
            VolumeChanging?.Invoke(Sender, new LevelChangedEventArgs(side, sliderType, CurrentDisplayMode, level));
        }

        /// <summary>
        /// Unlike the other events, this one carries only the level, with no side or slider type.
        /// </summary>
        public void HandleVolumeChangeCompleted(int level)
        {
            VolumeChangeCompleted?.Invoke(Sender, level);
        }

        public void HandleMuteChanged(Side side, SliderType sliderType, bool muted)
        {
            MuteChanged?.Invoke(Sender, new MuteChangedEventArgs(side, sliderType, CurrentDisplayMode, muted));
        }

        public void HandleViewLayoutChanged(string layoutStatus)
        {
            ViewLayoutChanged?.Invoke(Sender, layoutStatus);
        }
    }
}
