/*
 * Draws a two-band equalizer backdrop under two child VerticalSlider views: a gold line through
 * both slider thumbs, a translucent filled hill for each band, and a thin track with end ticks
 * behind each slider. SetupSliders must run once the child sliders exist and before the first
 * layout pass, because it looks them up, subscribes to their events and allocates the Point and
 * Path objects that UpdateView reads. Each layout pass and each slider progress change run
 * UpdateView. It recomputes the thumb points, rebuilds every path and size-dependent shader, and
 * invalidates so OnDraw paints the result. Slider events are re-raised as the chart's own Changing
 * and Changed events.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using Java.Lang;

namespace SmartApp.Droid.Controls.Equalizer
{
    public class DualEqualizerChart : RelativeLayout
    {
        /// <summary>
        /// Hex color strings parsed with Color.ParseColor in Initialize and UpdateView;
        /// colorSliderLine and colorSliderLineContrast are the two stops of each track's vertical
        /// fade.
        /// </summary>
        private const string colorSliderLine = "#73FFFFFF";
        private const string colorSliderLineContrast = "#26FFFFFF";
        private const string colorGradientShader = "#25FFFFFF";
        private const string colorGradient = "#F1BE48";

        private Paint gradientSliderLinePaint;
        private Paint verticalSliderLinePaint;
        private Paint horizontalSliderLinePaint;

        private VerticalSlider bassSlider;
        private VerticalSlider trebleSlider;

        /// <summary>
        /// The four points the gold line passes through, in order from left to right; SetupSliders
        /// creates them once and CalculateDataPoints overwrites their coordinates in place.
        /// </summary>
        private Point startPoint;
        private Point bassPoint;
        private Point treblePoint;
        private Point endPoint;

        private Path linePath;
        /// <summary>
        /// Its First and Second points serve as the two Bézier control points of the bass-to-treble
        /// segment; CalculateDataPoints rebuilds it after the points move.
        /// </summary>
        private ControlPoints bassToTreble;
        /// <summary>
        /// Stop offsets shared by both three-color gradients: the first color at 0, the second at
        /// half the span, and the third from 80% onward.
        /// </summary>
        private float[] colorsPositions;
        private int[] gradientSliderLineColors;
        private int[] verticalSliderLineColors;

        private Path bassCurve;
        private Paint curvePaint;
        private Path trebleCurve;
        private Path bassSliderVerticalLinePath;
        private Path trebleSliderVerticalLinePath;
        private Path bassSliderHorizontalLinePath;
        private Path trebleSliderHorizontalLinePath;
        private Path bassSliderHorizontalBottomLinePath;
        private Path trebleSliderHorizontalBottomLinePath;

        /// <summary>
        /// Changing events fire on every progress change with the slider as sender; Changed events
        /// relay the slider's ValueChanged with the chart as sender.
        /// </summary>
        public event EventHandler<int> BassValueChanging;
        public event EventHandler<int> TrebleValueChanging;
        public event EventHandler<int> BassValueChanged;
        public event EventHandler<int> TrebleValueChanged;

        public DualEqualizerChart(Context context) : base(context)
        {
            Initialize();
        }

        public DualEqualizerChart(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public DualEqualizerChart(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Used by the Android runtime to wrap an existing Java peer; unlike the other
        /// constructors, it does not call Initialize.
        /// </summary>
        protected DualEqualizerChart(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Reads and writes the slider's Progress directly, so SetupSliders must have run first.
        /// </summary>
        public int BassValue
        {
            get => bassSlider.Progress;
            set => bassSlider.Progress = value;
        }

        public int TrebleValue
        {
            get => trebleSlider.Progress;
            set => trebleSlider.Progress = value;
        }

        public string BassText { get; set; }
        public string TrebleText { get; set; }

        /// <summary>
        /// Must be called after the slider children are inflated. Handlers are attached with +=, so
        /// a second call subscribes each handler again.
        /// </summary>
        public void SetupSliders()
        {
            bassSlider = FindViewById<VerticalSlider>(Resource.Id.eqBassSlider);
            trebleSlider = FindViewById<VerticalSlider>(Resource.Id.eqTrebleValueSlider);

            bassSlider.ProgressChanged += OnProgressChangedBass;
            trebleSlider.ProgressChanged += OnProgressChangedTreble;

            bassSlider.ValueChanged += HandleBassSliderValueChanged;
            trebleSlider.ValueChanged += HandleTrebleSliderValueChanged;

            startPoint = new Point();
            bassPoint = new Point();
            treblePoint = new Point();
            endPoint = new Point();
            bassToTreble = new ControlPoints(bassPoint, treblePoint);

            linePath = new Path();
            bassCurve = new Path();
            trebleCurve = new Path();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The base pass positions the sliders first, so the bounds and thumb positions that
            // UpdateView reads are current.
            base.OnLayout(changed, l, t, r, b);

            UpdateView();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Android draws a ViewGroup's children after OnDraw, so everything painted here sits
            // beneath the sliders. The filled hills go first, then the gold line, then the tracks
            // and ticks on top.
            base.OnDraw(canvas);

            canvas.DrawPath(bassCurve, curvePaint);
            canvas.DrawPath(trebleCurve, curvePaint);

            canvas.DrawPath(linePath, gradientSliderLinePaint);

            canvas.DrawPath(bassSliderVerticalLinePath, verticalSliderLinePaint);
            canvas.DrawPath(trebleSliderVerticalLinePath, verticalSliderLinePaint);

            canvas.DrawPath(bassSliderHorizontalLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(trebleSliderHorizontalLinePath, horizontalSliderLinePaint);

            canvas.DrawPath(bassSliderHorizontalBottomLinePath, horizontalSliderLinePaint);
            canvas.DrawPath(trebleSliderHorizontalBottomLinePath, horizontalSliderLinePaint);
        }

        private void Initialize()
        {
            // RelativeLayout is a ViewGroup, and ViewGroups skip OnDraw by default; clearing this
            // flag makes OnDraw run.
            this.SetWillNotDraw(false);

            // Stroke widths are given in dp and converted to pixels; for example, 3 dp on a 480
            // dpi screen becomes 9 px.
            gradientSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(3, Context) };
            verticalSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(1, Context) };
            horizontalSliderLinePaint = new Paint() { StrokeWidth = ConvertDpToPixel(1, Context) };

            // All three stops are the same color, so the line's horizontal gradient renders as one
            // solid color.
            gradientSliderLineColors = new int[3]
                { Color.ParseColor(colorGradient), Color.ParseColor(colorGradient), Color.ParseColor(colorGradient) };
            // Track shader: the first color holds from the top to half the height, then fades to
            // the contrast color by 80% of the height and stays there.
            verticalSliderLineColors = new int[3]
            {
                Color.ParseColor(colorSliderLine),
                Color.ParseColor(colorSliderLine),
                Color.ParseColor(colorSliderLineContrast)
            };
            colorsPositions = new[] { 0, 0.5f, 0.8f };

            // Left with the default fill style, so the closed hill paths are filled rather than
            // stroked.
            curvePaint = new Paint();

            gradientSliderLinePaint.SetStyle(Paint.Style.Stroke);
            verticalSliderLinePaint.SetStyle(Paint.Style.Stroke);
            horizontalSliderLinePaint.SetStyle(Paint.Style.Stroke);
            horizontalSliderLinePaint.Color = Color.ParseColor(colorSliderLine);
        }

        private void UpdateView()
        {
            // CalculateDataPoints must run first, because every Create method reads the points it
            // updates.
            CalculateDataPoints();
            CreateSliderLinePath();
            CreateLinePath();
            CreateBassCurve();
            CreateTrebleCurve();

            var colors = new Color(Color.ParseColor(colorGradientShader));
            var colors2 = new Color(Color.ParseColor(colorGradientShader));

            // Shaders are recreated on every update because their extents use the current Width
            // and Height. The hill gradient's two colors are identical, so the hills get one
            // uniform translucent fill.
            curvePaint.SetShader(new LinearGradient(0, 0, 0, Height, colors2, colors, Shader.TileMode.Repeat));
            gradientSliderLinePaint.SetShader(new LinearGradient(0, 0, Width, 0, gradientSliderLineColors, colorsPositions,
                Shader.TileMode.Repeat));
            verticalSliderLinePaint.SetShader(new LinearGradient(0, 0, 0, Height, verticalSliderLineColors, colorsPositions,
                Shader.TileMode.Repeat));

            // Schedules OnDraw; the paths are rebuilt only here and never inside OnDraw.
            this.Invalidate();
        }

        private void CreateSliderLinePath()
        {
            // All offsets here are raw pixels, not dp. The track runs from 30 px above the bottom
            // to 30 px below the top, with ticks 15 px on either side of the slider center.
            var halfHorizontalLine = 15;
            bassSliderVerticalLinePath = new Path();
            trebleSliderVerticalLinePath = new Path();
            bassSliderHorizontalLinePath = new Path();
            trebleSliderHorizontalLinePath = new Path();
            bassSliderHorizontalBottomLinePath = new Path();
            trebleSliderHorizontalBottomLinePath = new Path();

            bassSliderVerticalLinePath.MoveTo(bassPoint.X, Height - 30);
            bassSliderVerticalLinePath.LineTo(bassPoint.X, 30);
            bassSliderHorizontalLinePath.MoveTo(bassPoint.X - halfHorizontalLine, 30);
            bassSliderHorizontalLinePath.LineTo(bassPoint.X + halfHorizontalLine, 30);
            // The second MoveTo opens a separate subpath, so this one path holds both the top and
            // the bottom tick.
            bassSliderHorizontalLinePath.MoveTo(bassPoint.X - halfHorizontalLine, Height - 30);
            bassSliderHorizontalLinePath.LineTo(bassPoint.X + halfHorizontalLine, Height - 30);

            trebleSliderVerticalLinePath.MoveTo(treblePoint.X, Height - 30);
            trebleSliderVerticalLinePath.LineTo(treblePoint.X, 30);
            trebleSliderHorizontalLinePath.MoveTo(treblePoint.X - halfHorizontalLine, 30);
            trebleSliderHorizontalLinePath.LineTo(treblePoint.X + halfHorizontalLine, 30);
            trebleSliderHorizontalLinePath.MoveTo(treblePoint.X - halfHorizontalLine, Height - 30);
            trebleSliderHorizontalLinePath.LineTo(treblePoint.X + halfHorizontalLine, Height - 30);
        }

        private void CreateLinePath()
        {
            // Shape: flat from the left edge at bass-thumb height to the bass thumb, then a cubic
            // curve to the treble thumb through the control points, then flat to endPoint.
            linePath = new Path();
            linePath.MoveTo(startPoint.X, startPoint.Y);

            linePath.LineTo(bassPoint.X, bassPoint.Y);
            linePath.CubicTo(bassToTreble.First.X, bassToTreble.First.Y, bassToTreble.Second.X, bassToTreble.Second.Y, treblePoint.X, treblePoint.Y);

            linePath.LineTo(endPoint.X, endPoint.Y);
        }

        private void CalculateDataPoints()
        {
            // startPoint and endPoint copy the outer thumbs' heights so the line's flat ends stay
            // level with them.
            startPoint.X = 0;
            startPoint.Y = GetCenterY(bassSlider);

            bassPoint.X = GetCenterX(bassSlider);
            bassPoint.Y = GetCenterY(bassSlider);
            treblePoint.X = GetCenterX(trebleSlider);
            treblePoint.Y = GetCenterY(trebleSlider);

            // Right is measured in the parent's coordinates; it equals Width only when the chart's
            // left edge is at 0.
            endPoint.X = Right;
            endPoint.Y = GetCenterY(trebleSlider); ;

            // Rebuilt from the updated points, so the line's control points follow the current
            // thumb positions.
            bassToTreble = new ControlPoints(bassPoint, treblePoint);
        }

        private void CreateBassCurve()
        {
            bassCurve = new Path();

            // Worked example with Width 900 and Height 300: third is 300 and middle is 150, so the
            // shape starts at (-600, 130), off the left edge, and ends at (900, 170). Integer
            // division truncates both third and middle.
            var third = Width / 3;
            var middle = Height / 2;
            var offset = 20;
            var bassOffset = -offset;
            var trebleOffset = offset;

            var bassStartPoint = new Point(2 * -third, middle + bassOffset);
            var endPoint = new Point(Width, middle + trebleOffset);

            var bassbassToEnd = new ControlPoints(bassStartPoint, bassPoint);
            var bassTrebleToEnd = new ControlPoints(bassPoint, endPoint);

            // Outline: the bottom-left corner, the off-screen start, a curve to the bass thumb, a
            // curve to the right edge, down to the bottom-right corner, then closed along the
            // bottom.
            bassCurve.MoveTo(0, Height);
            bassCurve.LineTo(bassStartPoint.X, bassStartPoint.Y);
            bassCurve.CubicTo(bassbassToEnd.First.X, bassbassToEnd.First.Y, bassbassToEnd.Second.X, bassbassToEnd.Second.Y,
                bassPoint.X, bassPoint.Y);
            bassCurve.CubicTo(bassTrebleToEnd.First.X, bassTrebleToEnd.First.Y, bassTrebleToEnd.Second.X, bassTrebleToEnd.Second.Y,
                endPoint.X, endPoint.Y);
            bassCurve.LineTo(Width, Height);
            bassCurve.Close();
        }

        private void CreateTrebleCurve()
        {
            trebleCurve = new Path();

            // Mirror of the bass hill. With Width 900 and Height 300 it starts at (0, 170) on the
            // left edge, curves through the treble thumb and ends at (1500, 130), beyond the right
            // edge.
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
            trebleCurve.CubicTo(bassbassToEnd.First.X, bassbassToEnd.First.Y, bassbassToEnd.Second.X, bassbassToEnd.Second.Y,
                treblePoint.X, treblePoint.Y);
            trebleCurve.CubicTo(bassTrebleToEnd.First.X, bassTrebleToEnd.First.Y, bassTrebleToEnd.Second.X,
                bassTrebleToEnd.Second.Y, endPoint.X, endPoint.Y);
            trebleCurve.LineTo(Width, Height);
            trebleCurve.Close();
        }

        private int GetCenterX(VerticalSlider slider)
        {
            // Midpoint between the slider's Left and Right, which are relative to the slider's
            // parent; for example, Left 100 and Right 161 give 30 + 100 = 130 with integer
            // division.
            return (slider.Right - slider.Left) / 2 + slider.Left;
        }

        private int GetCenterY(VerticalSlider slider)
        {
            // Uses the slider's reported thumb center, so the line and hills follow the thumb as
            // its progress changes.
            return slider.CenterLocationOfThumb.Y;
        }

        private static float ConvertDpToPixel(float dp, Context context)
        {
            var displayMetrics = context.Resources.DisplayMetrics!;
            // DensityDpi divided by the 160 dpi baseline gives the scale factor; the int cast
            // takes the enum's numeric value.
            return dp * ((int)displayMetrics.DensityDpi / (float)DisplayMetricsDensity.Default);
        }

        private void OnProgressChangedBass(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Paths are rebuilt before handlers run; the slider, not the chart, is passed as
            // sender, along with the new progress.
            UpdateView();
            BassValueChanging?.Invoke(sender, e.Progress);
        }

        private void OnProgressChangedTreble(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            UpdateView();
            TrebleValueChanging?.Invoke(sender, e.Progress);
        }

        private void HandleBassSliderValueChanged(object sender, int value)
        {
            // Re-raised with the chart as sender, unlike the Changing events.
            BassValueChanged?.Invoke(this, value);
        }

        private void HandleTrebleSliderValueChanged(object sender, int value)
        {
            TrebleValueChanged?.Invoke(this, value);
        }
    }
}
