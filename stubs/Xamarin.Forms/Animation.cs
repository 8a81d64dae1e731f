// Stand-in for Xamarin.Forms' animations: nothing moves on a screen, so an animation sets its end value at once and
// completes (answering false: not cancelled); a rotation completes after its length, as a wobble repeated until a
// popup closes (the home page's delete box) would otherwise never give the main looper back. Easing is kept as the
// function it is.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Easing
    {
        private readonly Func<double, double> easingFunc;

        public Easing(Func<double, double> easingFunc)
        {
            this.easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc));
        }

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? 4 * x * x * x : Math.Pow(2 * x - 2, 3) / 2 + 1);
        public static readonly Easing BounceIn = new Easing(x => 1 - BounceOut.Ease(1 - x));
        public static readonly Easing BounceOut = new Easing(x => x < 1 / 2.75 ? 7.5625 * x * x : x < 2 / 2.75 ? 7.5625 * (x -= 1.5 / 2.75) * x + 0.75
            : x < 2.5 / 2.75 ? 7.5625 * (x -= 2.25 / 2.75) * x + 0.9375 : 7.5625 * (x -= 2.625 / 2.75) * x + 0.984375);
        public static readonly Easing SpringIn = new Easing(x => x * x * (2.70158 * x - 1.70158));
        public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * (2.70158 * (x - 1) + 1.70158) + 1);

        public double Ease(double v) => easingFunc(v);

        public static implicit operator Easing(Func<double, double> func) => new Easing(func);
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(false);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(false);
        }

        public static async Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            await Task.Delay((int)length);
            return false;
        }

        public static void CancelAnimations(VisualElement view)
        {
        }
    }
}
