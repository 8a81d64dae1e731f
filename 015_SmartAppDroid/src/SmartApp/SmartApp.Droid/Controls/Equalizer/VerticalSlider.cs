using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Point = Android.Graphics.Point;

namespace SmartApp.Droid.Controls.Equalizer
{
    /// <summary>
    /// A seek bar standing upright: progress 0 at the bottom, Max at the top. The equalizer charts draw their curve
    /// through the centre of its thumb and take its value once the user lets go of the thumb.
    /// </summary>
    public class VerticalSlider : SeekBar
    {
        public VerticalSlider(Context context) : base(context)
        {
            StopTrackingTouch += OnStopTrackingTouch;
        }

        public VerticalSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            StopTrackingTouch += OnStopTrackingTouch;
        }

        public VerticalSlider(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            StopTrackingTouch += OnStopTrackingTouch;
        }

        protected VerticalSlider(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            StopTrackingTouch += OnStopTrackingTouch;
        }

        /// <summary>
        /// The value the user has left the slider at.
        /// </summary>
        public event EventHandler<int> ValueChanged;

        /// <summary>
        /// The centre of the thumb in the parent's coordinates: across, the middle of the slider; up, its progress
        /// over the slider's height.
        /// </summary>
        public Point CenterLocationOfThumb =>
            new Point((Left + Right) / 2, Max > 0 ? Bottom - Progress * Height / Max : Bottom);

        private void OnStopTrackingTouch(object sender, StopTrackingTouchEventArgs e)
        {
            ValueChanged?.Invoke(this, Progress);
        }
    }
}
