/*
 * Platform text measuring: the size of text within a width and font size, and the device's font
 * name.
 */
using Xamarin.Forms;

namespace SmartApp.Core.Helpers
{
    public interface ITextMeter
    {
        Size MeasureTextSize(string text, double width, double fontSize, string fontName = null);
        string GetDeviceFontName();
    }
}
