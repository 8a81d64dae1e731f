/*
 * Wraps a byte array as an ImageSource that opens a fresh MemoryStream over it per request.
 */
using System.IO;
using Xamarin.Forms;

namespace SmartApp.Core.Extensions
{
    public static class ByteExtensions
    {
        public static ImageSource ToImageSource(this byte[] @this)
        {
            return ImageSource.FromStream(() => new MemoryStream(@this));
        }
    }
}
