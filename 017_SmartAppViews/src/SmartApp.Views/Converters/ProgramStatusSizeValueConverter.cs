using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartApp.Views.Converters
{
    /// <summary>
    /// The scale of a program's icon in the carousel: full when it is the selected program, smaller otherwise.
    /// </summary>
    public class ProgramStatusSizeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool selected && selected ? 1.0 : 0.8;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
