// Stand-in for Xamarin.Forms' ImageSource: where an image comes from: a file of the app (by name; written in XAML or
// given as a string), an address, or a stream opened when the image is read. Nothing is loaded.
using System;
using System.IO;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource(stream);

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// A relative URI is kept here as given; Forms throws ArgumentException for one.
        /// </summary>
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public sealed class StreamImageSource : ImageSource
    {
        internal StreamImageSource(Func<Stream> stream)
        {
            Stream = stream;
        }

        public Func<Stream> Stream { get; }
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };

        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public override string ToString() => Uri?.ToString();
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (ImageSource)value?.Trim();
    }

    public sealed class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new FileImageSource { File = value?.Trim() };
    }
}
