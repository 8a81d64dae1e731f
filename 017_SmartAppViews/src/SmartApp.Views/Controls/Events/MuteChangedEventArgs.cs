/*
 * Immutable event data that reports a slider's mute state, tagged with its side, slider type and
 * display mode. The constructor sets every value once.
 */
using System;
using SmartApp.Core;
using SmartApp.Views.Controls.Enumerations;

namespace SmartApp.Views.Controls.Events
{
    public class MuteChangedEventArgs : EventArgs
    {
        public MuteChangedEventArgs(Side side, SliderType sliderType, DisplayMode displayMode, bool muted)
        {
            Side = side;
            VolumeSliderType = sliderType;
            Muted = muted;
            DisplayMode = displayMode;
        }

        public Side Side { get; }

        /// <summary>
        /// Holds the constructor's sliderType argument, named differently from
        /// LevelChangedEventArgs.SliderType.
        /// </summary>
        public SliderType VolumeSliderType { get; }

        public DisplayMode DisplayMode { get; }

        public bool Muted { get; }
    }
}
