// Stand-in for Xamarin.Forms' Size: a width and a height.
namespace Xamarin.Forms
{
    public readonly struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Read-only here; in Forms both Width and Height can be set.
        /// </summary>
        public double Width { get; }

        public double Height { get; }
    }
}
