// Stand-in for the Android.Widget views the app builds on (Mono.Android): the relative layout (its children keep the
// bounds they are laid out with: the stand-in measures nothing) and the seek bar (a progress from 0 to Max; each change
// raises ProgressChanged, FromUser false when the code set it; a drag by the user ends with StopTrackingTouch).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RelativeLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ProgressBar(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual int Max { get; set; } = 100;

        /// <summary>Kept within 0..Max, as Android keeps it.</summary>
        public virtual int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            value = Math.Clamp(value, 0, Max);
            if (value != _progress)
            {
                _progress = value;
                OnProgressChanged(value, fromUser);
            }
        }

        private protected virtual void OnProgressChanged(int progress, bool fromUser)
        {
        }
    }

    public class SeekBar : ProgressBar
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected SeekBar(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>The user has let go of the thumb.</summary>
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>Stand-in only: the user drags the thumb to a progress and lets go of it.</summary>
        public void Drag(int progress)
        {
            SetProgress(progress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        private protected override void OnProgressChanged(int progress, bool fromUser) =>
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));
    }
}
