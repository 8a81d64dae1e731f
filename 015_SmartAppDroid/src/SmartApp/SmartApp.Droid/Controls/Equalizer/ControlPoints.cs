/*
 * Derives two points at the horizontal midpoint of a start and end point, the first at the start's
 * height, the second at the end's.
 */
using Android.Graphics;

namespace SmartApp.Droid.Controls.Equalizer
{
    public class ControlPoints
    {
        private readonly Android.Graphics.Point second = new Android.Graphics.Point();
        private readonly Android.Graphics.Point first = new Android.Graphics.Point();

        public ControlPoints(Android.Graphics.Point start, Android.Graphics.Point end)
        {
            // Integer division truncates, so start X 10 and end X 15 give 5 / 2 = 2, and X becomes
            // 12.
            first.X = (end.X - start.X) / 2 + start.X;
            first.Y = start.Y;
            second.X = (end.X - start.X) / 2 + start.X;
            second.Y = end.Y;
        }

        public Android.Graphics.Point First => first;

        public Android.Graphics.Point Second => second;
    }
}
