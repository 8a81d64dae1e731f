/*
 * Copies a stream, from its current position, into a byte array, or hands it to an ImageSource.
 */
using System.IO;
using Xamarin.Forms;

namespace SmartApp.Core.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream @this)
        {
            using var memoryStream = new MemoryStream();
            @this.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        public static ImageSource ToImageSource(this Stream @this)
        {
            // Each request gets the same instance, not a fresh stream.
            return ImageSource.FromStream(() => @this);
        }
    }
}
