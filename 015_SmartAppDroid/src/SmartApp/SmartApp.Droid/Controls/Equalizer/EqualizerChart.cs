/*
 * Paints a three-band equalizer backdrop under three VerticalSlider children: a gold line through
 * the bass, mid and treble thumbs, a translucent filled hill for each band, and a vertical track
 * with end ticks behind each slider. SetupSliders must be called once the child sliders exist and
 * before layout, since it looks them up, subscribes to their events and allocates the points and
 * paths that UpdateView uses. OnLayout and every slider progress change run UpdateView. It
 * re-reads thumb positions, rebuilds the paths and size-dependent shaders, and invalidates so
 * OnDraw paints the result. The sliders' ProgressChanged and ValueChanged are forwarded as
 * per-band Changing and Changed events.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using Path = Android.Graphics.Path;
using Point = Android.Graphics.Point;

namespace SmartApp.Droid.Controls.Equalizer
{
    public class Chart : RelativeLayout
    {
        /// <summary>
        /// The gold line uses a 3 dp stroke; the track and tick paints use 1 dp strokes, and all
        /// three are set to stroke style in Initialize.
        /// </summary>
        private Paint gradientSliderLinePaint;
        private Paint verticalSliderLinePaint;
        private Paint horizontalSliderLinePaint;

        private VerticalSlider bassSlider;
        private VerticalSlider midSlider;
        private VerticalSlider trebleSlider;

        /// <summary>
        /// Points of the gold line in order from left to right; SetupSliders creates them once and
        /// CalculateDataPoints overwrites their coordinates in place.
        /// </summary>
        private Point startPoint;
        private Point bassPoint;
        private Point midPoint;
        private Point treblePoint;
        private Point endPoint;

        private Path linePath;
        /// <summary>
        /// Control-point pairs for the two cubic segments of linePath, bass to mid and mid to
        /// treble; both are recreated after each point update.
        /// </summary>
        private ControlPoints bassToMid;
        private ControlPoints midToTreble;
        /// <summary>
        /// Stop offsets shared by both three-stop gradients: 0, half, and 80% of the gradient span.
        /// </summary>
        private float[] colorsPositions;
        private int[] gradientSliderLineColors;
        private int[] verticalSliderLineColors;

        private Path bassCurve;
        private Paint curvePaint;
        private Path midCurve;
        private Path trebleCurve;
        private Path basSliderVerticalLinePath;
        private Path midSliderVerticalLinePath;
        private Path trebleSliderVerticalLinePath;
        private Path basSliderHorizontalLinePath;
        private Path midSliderHorizontalLinePath;
        private Path trebleSliderHorizontalLinePath;
        private Path basSliderHorizontalBottomLinePath;
        private Path midSliderHorizontalBottomLinePath;
        private Path trebleSliderHorizontalBottomLinePath;

        /// <summary>
        /// Changing events carry each progress change with the slider as sender; Changed events
        /// relay the slider's ValueChanged with the chart as sender.
        /// </summary>
        public event EventHandler<int> BassValueChanging;
        public event EventHandler<int> MidValueChanging;
        public event EventHandler<int> TrebleValueChanging;
        public event EventHandler<int> BassValueChanged;
        public event EventHandler<int> MidValueChanged;
        public event EventHandler<int> TrebleValueChanged;

        public Chart(Context context) : base(context) { Initialize(); }
        public Chart(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public Chart(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Runtime constructor for wrapping an existing Java object; it does not call Initialize.
        /// </summary>
        protected Chart(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Passes straight through to the slider's Progress, so SetupSliders must have run first;
        /// the same holds for MidValue and TrebleValue.
        /// </summary>
        public int BassValue
        {
            get => bassSlider.Progress;
            set => bassSlider.Progress = value;
        }

        public int MidValue
        {
            get => midSlider.Progress;
            set => midSlider.Progress = value;
        }

        public int TrebleValue
        {
            get => trebleSlider.Progress;
            set => trebleSlider.Progress = value;
        }

        public string BassText { get; set; }
        public string MidText { get; set; }
        public string TrebleText { get; set; }

        /// <summary>
        /// Must follow inflation of the three sliders. Subscriptions use +=, so a second call would
        /// attach every handler twice.
        /// </summary>
        public void SetupSliders()
        {
            bassSlider = FindViewById<VerticalSlider>(Resource.Id.eqBassSlider);
            midSlider = FindViewById<VerticalSlider>(Resource.Id.eqMidSlider);
            trebleSlider = FindViewById<VerticalSlider>(Resource.Id.eqTrebleValueSlider);

            bassSlider.ProgressChanged += OnProgressChangedBass;
            midSlider.ProgressChanged += OnProgressChangedMid;
            trebleSlider.ProgressChanged += OnProgressChangedTreble;

            bassSlider.ValueChanged += HandleBassSliderValueChanged;
            midSlider.ValueChanged += HandleMidSliderValueChanged;
            trebleSlider.ValueChanged += HandleTrebleSliderValueChanged;

            startPoint = new Point();
            bassPoint = new Point();
            midPoint = new Point();
            treblePoint = new Point();
            endPoint = new Point();
            bassToMid = new ControlPoints(bassPoint, midPoint);
            midToTreble = new ControlPoints(midPoint, treblePoint);

            linePath = new Path();
            bassCurve = new Path();
            midCurve = new Path();
            trebleCurve = new Path();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The base pass places the children first, so their bounds and thumb positions are
            // current for UpdateView.
            base.OnLayout(changed, l, t, r, b);

            UpdateView();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Children are drawn after OnDraw, so these shapes lie under the sliders. The order
            // sets the overlap: hills first, then the gold line, then tracks and ticks.
            base.OnDraw(canvas);

            canvas.DrawPath(bassCurve, curvePaint);
            canvas.DrawPath(midCurve, curvePaint);
            canvas.DrawPath(trebleCurve, curvePaint);

            canvas.DrawPath(linePath, gradientSliderLinePaint);

            canvas.DrawPath(basSliderVerticalLinePath, verticalSliderLinePaint);
            canvas.DrawPath(midSliderVerticalLinePath, verticalSliderLinePaint);
            canvas.DrawPath(trebleSliderVerticalLinePath, verticalSliderLinePaint);

            canvas.DrawPath(basSliderHorizontalLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(midSliderHorizontalLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(trebleSliderHorizontalLinePath, horizontalSliderLinePaint);

            canvas.DrawPath(basSliderHorizontalBottomLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(midSliderHorizontalBottomLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(trebleSliderHorizontalBottomLinePath, horizontalSliderLinePaint);
        }

        private void Initialize()
        {
            // ViewGroups skip OnDraw unless this flag is cleared.
            this.SetWillNotDraw(false);

            // On a 320 dpi screen these come to 6 px for the gold line and 2 px for the tracks and
            // ticks.
            gradientSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(3, Context) };
            verticalSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(1, Context) };
            horizontalSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(1, Context) };

            // Three identical stops make the gold line a flat color despite the shader.
            gradientSliderLineColors = new int[3] { Android.Graphics.Color.ParseColor("#F1BE48"), Android.Graphics.Color.ParseColor("#F1BE48"), Android.Graphics.Color.ParseColor("#F1BE48") };
            // The top half of each track holds the first color, then it fades to the last color
            // between 50% and 80% of the height.
            verticalSliderLineColors = new int[3] { Android.Graphics.Color.ParseColor("#73FFFFFF"), Android.Graphics.Color.ParseColor("#73FFFFFF"), Android.Graphics.Color.ParseColor("#26FFFFFF") };
            colorsPositions = new float[3] { 0, 0.5f, 0.8f };

            // Default fill style, so the closed hill paths are filled.
            curvePaint = new Paint();

            gradientSliderLinePaint.SetStyle(Paint.Style.Stroke);
            verticalSliderLinePaint.SetStyle(Paint.Style.Stroke);
            horizontalSliderLinePaint.SetStyle(Paint.Style.Stroke);
            horizontalSliderLinePaint.Color = Android.Graphics.Color.ParseColor("#73FFFFFF");
        }

        private void UpdateView()
        {
            // Point calculation comes first because every path builder reads the points.
            CalculateDataPoints();
            CreateSliderLinePath();
            CreateLinePath();
            CreateBassCurve();
            CreateMidCurve();
            CreateTrebleCurve();

            var colors = new Color(Android.Graphics.Color.ParseColor("#25FFFFFF"));
            var colors2 = new Color(Android.Graphics.Color.ParseColor("#25FFFFFF"));

            // Built here rather than in Initialize because each gradient spans the current Height
            // or Width. Identical start and end colors give the hills a flat translucent fill.
            curvePaint.SetShader(new LinearGradient(0, 0, 0, Height, colors2, colors, Shader.TileMode.Repeat));
            gradientSliderLinePaint.SetShader(new LinearGradient(0, 0, Width, 0, gradientSliderLineColors, colorsPositions, Shader.TileMode.Repeat));
            verticalSliderLinePaint.SetShader(new LinearGradient(0, 0, 0, Height, verticalSliderLineColors, colorsPositions, Shader.TileMode.Repeat));

            this.Invalidate();
        }

        /// <summary>
        /// Track geometry uses fixed pixel values, not dp: a vertical line from Height - 30 up to y
        /// = 30 at the slider's center X, with 30 px wide ticks at both ends.
        /// </summary>
        private void CreateSliderLinePath()
        {
            var halfHorizontalLine = 15;
            basSliderVerticalLinePath = new Path();
            midSliderVerticalLinePath = new Path();
            trebleSliderVerticalLinePath = new Path();
            basSliderHorizontalLinePath = new Path();
            midSliderHorizontalLinePath = new Path();
            trebleSliderHorizontalLinePath = new Path();
            basSliderHorizontalBottomLinePath = new Path();
            midSliderHorizontalBottomLinePath = new Path();
            trebleSliderHorizontalBottomLinePath = new Path();

            basSliderVerticalLinePath.MoveTo(bassPoint.X, Height - 30);
            basSliderVerticalLinePath.LineTo(bassPoint.X, 30);
            basSliderHorizontalLinePath.MoveTo(bassPoint.X - halfHorizontalLine, 30);
            basSliderHorizontalLinePath.LineTo(bassPoint.X + halfHorizontalLine, 30);
            // This MoveTo starts a new subpath in the same path, so the top and bottom ticks are
            // both drawn from basSliderHorizontalLinePath.
            basSliderHorizontalLinePath.MoveTo(bassPoint.X - halfHorizontalLine, Height - 30);
            basSliderHorizontalLinePath.LineTo(bassPoint.X + halfHorizontalLine, Height - 30);

            midSliderVerticalLinePath.MoveTo(midPoint.X, Height - 30);
            midSliderVerticalLinePath.LineTo(midPoint.X, 30);
            midSliderHorizontalLinePath.MoveTo(midPoint.X - halfHorizontalLine, 30);
            midSliderHorizontalLinePath.LineTo(midPoint.X + halfHorizontalLine, 30);
            midSliderHorizontalLinePath.MoveTo(midPoint.X - halfHorizontalLine, Height - 30);
            midSliderHorizontalLinePath.LineTo(midPoint.X + halfHorizontalLine, Height - 30);

            trebleSliderVerticalLinePath.MoveTo(treblePoint.X, Height - 30);
            trebleSliderVerticalLinePath.LineTo(treblePoint.X, 30);
            trebleSliderHorizontalLinePath.MoveTo(treblePoint.X - halfHorizontalLine, 30);
            trebleSliderHorizontalLinePath.LineTo(treblePoint.X + halfHorizontalLine, 30);
            trebleSliderHorizontalLinePath.MoveTo(treblePoint.X - halfHorizontalLine, Height - 30);
            trebleSliderHorizontalLinePath.LineTo(treblePoint.X + halfHorizontalLine, Height - 30);
        }

        private void CreateLinePath()
        {
            // A fresh Path replaces the previous shape. The line runs flat from x = 0 to the bass
            // thumb, curves to the mid thumb and then the treble thumb in two cubic segments, then
            // runs flat to endPoint.
            linePath = new Path();
            linePath.MoveTo(startPoint.X, startPoint.Y);

            linePath.LineTo(bassPoint.X, bassPoint.Y);
            linePath.CubicTo(bassToMid.First.X, bassToMid.First.Y, bassToMid.Second.X, bassToMid.Second.Y, midPoint.X, midPoint.Y);
            linePath.CubicTo(midToTreble.First.X, midToTreble.First.Y, midToTreble.Second.X, midToTreble.Second.Y, treblePoint.X, treblePoint.Y);

            linePath.LineTo(endPoint.X, endPoint.Y);
        }

        private void CalculateDataPoints()
        {
            // The line's end points take the heights of the bass and treble thumbs, so its flat
            // ends line up with the outer sliders.
            startPoint.X = 0;
            startPoint.Y = GetCenterY(bassSlider);

            bassPoint.X = GetCenterX(bassSlider);
            bassPoint.Y = GetCenterY(bassSlider);
            midPoint.X = GetCenterX(midSlider);
            midPoint.Y = GetCenterY(midSlider);
            treblePoint.X = GetCenterX(trebleSlider);
            treblePoint.Y = GetCenterY(trebleSlider);

            // Right is in the parent's coordinates; it equals Width only when the chart's left
            // edge is at 0.
            endPoint.X = Right;
            endPoint.Y = GetCenterY(trebleSlider); ;

            // Recreated from the updated points, so both curve segments use the current thumb
            // positions.
            bassToMid = new ControlPoints(bassPoint, midPoint);
            midToTreble = new ControlPoints(midPoint, treblePoint);
        }

        private void CreateBassCurve()
        {
            bassCurve = new Path();

            // With Width 900 and Height 300, third is 300 and middle is 150. The start is (-600,
            // 130), off the left edge, and the end is (900, 170) on the right edge. The outline
            // runs bottom-left, start, bass thumb, end, bottom-right, then closes.
            var third = Width / 3;
            var middle = Height / 2;
            var offset = 20;
            var bassOffset = -offset;
            var trebleOffset = offset;

            var bassStartPoint = new Point(2 * -third, middle + bassOffset);
            var endPoint = new Point(Width, middle + trebleOffset);

            var bassbassToEnd = new ControlPoints(bassStartPoint, bassPoint);
            var bassTrebleToEnd = new ControlPoints(bassPoint, endPoint);

            bassCurve.MoveTo(0, Height);
            bassCurve.LineTo(bassStartPoint.X, bassStartPoint.Y);
            bassCurve.CubicTo(bassbassToEnd.First.X, bassbassToEnd.First.Y, bassbassToEnd.Second.X, bassbassToEnd.Second.Y, bassPoint.X, bassPoint.Y);
            bassCurve.CubicTo(bassTrebleToEnd.First.X, bassTrebleToEnd.First.Y, bassTrebleToEnd.Second.X, bassTrebleToEnd.Second.Y, endPoint.X, endPoint.Y);
            bassCurve.LineTo(Width, Height);
            bassCurve.Close();
        }

        private void CreateMidCurve()
        {
            midCurve = new Path();

            // Both ends of the mid hill sit 20 px below the middle and a third of the width
            // outside the view. With Width 900 and Height 300 it starts at (-300, 170), passes
            // through the mid thumb and ends at (1200, 170).
            var third = Width / 3;
            var middle = Height / 2;
            var offset = 20;
            var trebleOffset = offset;

            var midStartPoint = new Point(-third, middle + trebleOffset);
            var midEndPoint = new Point(Width + third, middle + trebleOffset);

            var midbassToEnd = new ControlPoints(midStartPoint, midPoint);
            var _bassToTreble = new ControlPoints(midPoint, midEndPoint);

            // Same outline as the other hills: from the bottom-left corner out to the start point,
            // two curves meeting at the thumb, down to the bottom-right corner, then closed.
            midCurve.MoveTo(0, Height);
            midCurve.LineTo(midStartPoint.X, midStartPoint.Y);
            midCurve.CubicTo(midbassToEnd.First.X, midbassToEnd.First.Y, midbassToEnd.Second.X, midbassToEnd.Second.Y, midPoint.X, midPoint.Y);
            midCurve.CubicTo(_bassToTreble.First.X, _bassToTreble.First.Y, _bassToTreble.Second.X, _bassToTreble.Second.Y, midEndPoint.X, midEndPoint.Y);
            midCurve.LineTo(Width, Height);
            midCurve.Close();
        }

        private void CreateTrebleCurve()
        {
            trebleCurve = new Path();

            // Mirrors the bass hill. With Width 900 and Height 300 it starts at (0, 170) and ends
            // at (1500, 130), two thirds of the width beyond the right edge.
            var third = Width / 3;
            var middle = Height / 2;
            var offset = 20;
            var bassOffset = offset;
            var trebleOffset = -offset;

            var bassStartPoint = new Point(0, middle + bassOffset);
            var endPoint = new Point(Width + 2 * third, middle + trebleOffset);

            var bassbassToEnd = new ControlPoints(bassStartPoint, treblePoint);
            var bassTrebleToEnd = new ControlPoints(treblePoint, endPoint);

            trebleCurve.MoveTo(0, Height);
            trebleCurve.LineTo(bassStartPoint.X, bassStartPoint.Y);
            trebleCurve.CubicTo(bassbassToEnd.First.X, bassbassToEnd.First.Y, bassbassToEnd.Second.X, bassbassToEnd.Second.Y, treblePoint.X, treblePoint.Y);
            trebleCurve.CubicTo(bassTrebleToEnd.First.X, bassTrebleToEnd.First.Y, bassTrebleToEnd.Second.X, bassTrebleToEnd.Second.Y, endPoint.X, endPoint.Y);
            trebleCurve.LineTo(Width, Height);
            trebleCurve.Close();
        }

        private int GetCenterX(VerticalSlider slider)
        {
            // Horizontal center from the parent-relative bounds; Left 200 and Right 261 give 30 +
            // 200 = 230, with integer division dropping the half pixel.
            return (slider.Right - slider.Left) / 2 + slider.Left;
        }

        private int GetCenterY(VerticalSlider slider)
        {
            // Y comes from the slider's own thumb center, so the line tracks the thumb.
            return slider.CenterLocationOfThumb.Y;
        }

        private static float ConvertDpToPixel(float dp, Context context)
        {
            var displayMetrics = context.Resources.DisplayMetrics!;
            // Scales by density relative to the 160 dpi baseline; the int cast converts the enum
            // to its number.
            return dp * ((int)displayMetrics.DensityDpi / (float)DisplayMetricsDensity.Default);
        }

        private void OnProgressChangedBass(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Rebuilds and invalidates before notifying, then passes the slider as sender along
            // with the new progress.
            UpdateView();
            BassValueChanging?.Invoke(sender, e.Progress);
        }

        private void OnProgressChangedMid(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            UpdateView();
            MidValueChanging?.Invoke(sender, e.Progress);
        }

        private void OnProgressChangedTreble(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            UpdateView();
            TrebleValueChanging?.Invoke(sender, e.Progress);
        }

        private void HandleBassSliderValueChanged(object sender, int value)
        {
            // The chart is the sender here, unlike the Changing events.
            BassValueChanged?.Invoke(this, value);
        }

        private void HandleMidSliderValueChanged(object sender, int value)
        {
            MidValueChanged?.Invoke(this, value);
        }

        private void HandleTrebleSliderValueChanged(object sender, int value)
        {
            TrebleValueChanged?.Invoke(this, value);
        }
    }
}
