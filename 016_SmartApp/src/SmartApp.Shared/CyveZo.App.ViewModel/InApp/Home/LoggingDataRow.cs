using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.Home
{
    /// <summary>
    /// A line of the log panel on the home screen.
    /// </summary>
    public class LoggingDataRow
    {
        public string FirstLine { get; set; }

        public string SecondLine { get; set; }

        public string Timestamp { get; set; }

        public string LoggingTypeMessage { get; set; }

        public Color LoggingTypeBackgroundColor { get; set; }

        public Color LoggingTypeTextColor { get; set; }
    }
}
