using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartApp.Views.Converters
{
    /// <summary>
    /// The height of a grid row that holds a view: Auto (or the length the parameter gives) while it is visible, else 0.
    /// </summary>
    public class IsVisibleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool isVisible && isVisible))
            {
                return new GridLength(0);
            }
            var length = parameter?.ToString().Trim('\'');
            return string.IsNullOrEmpty(length) || length == "Auto" ? GridLength.Auto : new GridLength(double.Parse(length, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
