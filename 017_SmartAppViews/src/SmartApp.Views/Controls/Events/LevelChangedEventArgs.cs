/*
 * Immutable event data that carries a new slider level with the side, slider type and display mode
 * it belongs to. The constructor sets every value once.
 */
using System;
using SmartApp.Core;
using SmartApp.Views.Controls.Enumerations;

namespace SmartApp.Views.Controls.Events
{
    /// <inheritdoc />
    public class LevelChangedEventArgs : EventArgs
    {
        public LevelChangedEventArgs(Side side, SliderType sliderType, DisplayMode displayMode, int level)
        {
            Side = side;
            SliderType = sliderType;
            DisplayMode = displayMode;
            Level = level;
        }

        public Side Side { get; }

        public SliderType SliderType { get; }

        public DisplayMode DisplayMode { get; }

        /// <summary>
        /// The level is stored exactly as passed, with no range check or clamping here.
        /// </summary>
        public int Level { get; }
    }
}
