// Stand-in for Syncfusion's linear progress bar (Syncfusion.XForms.ProgressBar.SfLinearProgressBar): a view that holds
// its progress and its look. Nothing is drawn or animated.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d);
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(nameof(IsIndeterminate), typeof(bool), typeof(SfLinearProgressBar), false);
        public static readonly BindableProperty TrackHeightProperty = BindableProperty.Create(nameof(TrackHeight), typeof(double), typeof(SfLinearProgressBar), 3d);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfLinearProgressBar), Color.Default);
        public static readonly BindableProperty GapWidthProperty = BindableProperty.Create(nameof(GapWidth), typeof(double), typeof(SfLinearProgressBar), 0d);
        public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(double), typeof(SfLinearProgressBar), 1500d);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(SfLinearProgressBar), default(Thickness));

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

        public double TrackHeight { get => (double)GetValue(TrackHeightProperty); set => SetValue(TrackHeightProperty, value); }

        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

        public double GapWidth { get => (double)GetValue(GapWidthProperty); set => SetValue(GapWidthProperty, value); }

        public double AnimationDuration { get => (double)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }
}
