// Stand-in for Xamarin.Forms' ImageSource: where an image comes from; here a stream, opened when the image is read.
using System;
using System.IO;

namespace Xamarin.Forms
{
    public abstract class ImageSource
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource(stream);
    }

    public sealed class StreamImageSource : ImageSource
    {
        internal StreamImageSource(Func<Stream> stream)
        {
            Stream = stream;
        }

        public Func<Stream> Stream { get; }
    }
}
