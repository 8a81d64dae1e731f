// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: a view drawn by its PaintSurface handlers. InvalidateSurface()
// draws it: a raster surface of the view's size (100 x 100 while it has none) is made and PaintSurface is raised with
// it. Nothing is shown.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        private const int DefaultSize = 100;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Width > 0 ? (int)Math.Ceiling(Width) : DefaultSize, Height > 0 ? (int)Math.Ceiling(Height) : DefaultSize);
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface));
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface)
        {
            Surface = surface;
        }

        public SKSurface Surface { get; }
    }
}
