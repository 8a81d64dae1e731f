// Stand-in for Syncfusion's range slider (Syncfusion.SfRangeSlider.XForms.SfRangeSlider): a view that holds a value
// between Minimum and Maximum; each change of Value raises ValueChanging. Drag(value) is what a user's drag of the thumb
// to that value does: ThumbTouchDown, DragStarted, the value (within Minimum and Maximum), DragCompleted, ThumbTouchUp.
// Nothing is drawn.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public class SfRangeSlider : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRangeSlider), 0d,
            propertyChanged: (b, o, n) => ((SfRangeSlider)b).ValueChanging?.Invoke(b, new ValueEventArgs((double)n)));
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfRangeSlider), 100d);
        public static readonly BindableProperty RangeStartProperty = BindableProperty.Create(nameof(RangeStart), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty RangeEndProperty = BindableProperty.Create(nameof(RangeEnd), typeof(double), typeof(SfRangeSlider), 100d);
        public static readonly BindableProperty StepFrequencyProperty = BindableProperty.Create(nameof(StepFrequency), typeof(double), typeof(SfRangeSlider), 1d);
        public static readonly BindableProperty TickFrequencyProperty = BindableProperty.Create(nameof(TickFrequency), typeof(double), typeof(SfRangeSlider), 1d);
        public static readonly BindableProperty ThumbSizeProperty = BindableProperty.Create(nameof(ThumbSize), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty TrackSelectionThicknessProperty = BindableProperty.Create(nameof(TrackSelectionThickness), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty TrackSelectionColorProperty = BindableProperty.Create(nameof(TrackSelectionColor), typeof(Color), typeof(SfRangeSlider), Color.Default);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfRangeSlider), Color.Default);
        public static readonly BindableProperty KnobColorProperty = BindableProperty.Create(nameof(KnobColor), typeof(Color), typeof(SfRangeSlider), Color.Default);
        public static readonly BindableProperty ShowValueLabelProperty = BindableProperty.Create(nameof(ShowValueLabel), typeof(bool), typeof(SfRangeSlider), false);
        public static readonly BindableProperty ShowRangeProperty = BindableProperty.Create(nameof(ShowRange), typeof(bool), typeof(SfRangeSlider), false);
        public static readonly BindableProperty ShowCustomLabelProperty = BindableProperty.Create(nameof(ShowCustomLabel), typeof(bool), typeof(SfRangeSlider), false);
        public static readonly BindableProperty LabelPlacementProperty = BindableProperty.Create(nameof(LabelPlacement), typeof(LabelPlacement), typeof(SfRangeSlider), LabelPlacement.BottomRight);
        public static readonly BindableProperty ValuePlacementProperty = BindableProperty.Create(nameof(ValuePlacement), typeof(ValuePlacement), typeof(SfRangeSlider), ValuePlacement.BottomRight);
        public static readonly BindableProperty SnapsToProperty = BindableProperty.Create(nameof(SnapsTo), typeof(SnapsTo), typeof(SfRangeSlider), SnapsTo.None);
        public static readonly BindableProperty ToolTipPlacementProperty = BindableProperty.Create(nameof(ToolTipPlacement), typeof(ToolTipPlacement), typeof(SfRangeSlider), ToolTipPlacement.None);
        public static readonly BindableProperty TickPlacementProperty = BindableProperty.Create(nameof(TickPlacement), typeof(TickPlacement), typeof(SfRangeSlider), TickPlacement.None);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(Orientation), typeof(SfRangeSlider), Orientation.Horizontal);

        public event EventHandler<ValueEventArgs> ValueChanging;

        public event EventHandler<DragThumbEventArgs> ThumbTouchDown;

        public event EventHandler<DragThumbEventArgs> DragStarted;

        public event EventHandler<DragThumbEventArgs> DragCompleted;

        public event EventHandler<DragThumbEventArgs> ThumbTouchUp;

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double RangeStart { get => (double)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }

        public double RangeEnd { get => (double)GetValue(RangeEndProperty); set => SetValue(RangeEndProperty, value); }

        public double StepFrequency { get => (double)GetValue(StepFrequencyProperty); set => SetValue(StepFrequencyProperty, value); }

        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }

        public double ThumbSize { get => (double)GetValue(ThumbSizeProperty); set => SetValue(ThumbSizeProperty, value); }

        public double TrackSelectionThickness { get => (double)GetValue(TrackSelectionThicknessProperty); set => SetValue(TrackSelectionThicknessProperty, value); }

        public Color TrackSelectionColor { get => (Color)GetValue(TrackSelectionColorProperty); set => SetValue(TrackSelectionColorProperty, value); }

        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        public Color KnobColor { get => (Color)GetValue(KnobColorProperty); set => SetValue(KnobColorProperty, value); }

        public bool ShowValueLabel { get => (bool)GetValue(ShowValueLabelProperty); set => SetValue(ShowValueLabelProperty, value); }

        public bool ShowRange { get => (bool)GetValue(ShowRangeProperty); set => SetValue(ShowRangeProperty, value); }

        public bool ShowCustomLabel { get => (bool)GetValue(ShowCustomLabelProperty); set => SetValue(ShowCustomLabelProperty, value); }

        public LabelPlacement LabelPlacement { get => (LabelPlacement)GetValue(LabelPlacementProperty); set => SetValue(LabelPlacementProperty, value); }

        public ValuePlacement ValuePlacement { get => (ValuePlacement)GetValue(ValuePlacementProperty); set => SetValue(ValuePlacementProperty, value); }

        public SnapsTo SnapsTo { get => (SnapsTo)GetValue(SnapsToProperty); set => SetValue(SnapsToProperty, value); }

        public ToolTipPlacement ToolTipPlacement { get => (ToolTipPlacement)GetValue(ToolTipPlacementProperty); set => SetValue(ToolTipPlacementProperty, value); }

        public TickPlacement TickPlacement { get => (TickPlacement)GetValue(TickPlacementProperty); set => SetValue(TickPlacementProperty, value); }

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        /// <summary>A user's drag of the thumb to the value, from touching it to letting it go.</summary>
        public void Drag(double value)
        {
            if (!IsEnabled)
            {
                return;
            }
            ThumbTouchDown?.Invoke(this, new DragThumbEventArgs());
            DragStarted?.Invoke(this, new DragThumbEventArgs());
            Value = Math.Min(Maximum, Math.Max(Minimum, value));
            DragCompleted?.Invoke(this, new DragThumbEventArgs());
            ThumbTouchUp?.Invoke(this, new DragThumbEventArgs());
        }
    }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class DragThumbEventArgs : EventArgs
    {
    }

    public enum LabelPlacement
    {
        BottomRight,
    }

    public enum ValuePlacement
    {
        BottomRight,
    }

    public enum SnapsTo
    {
        None,
    }

    public enum ToolTipPlacement
    {
        None,
    }

    public enum TickPlacement
    {
        None,
    }

    public enum Orientation
    {
        Horizontal,
    }
}
