using Android.Content;
using Serilog.Core;
using Serilog.Events;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Settings;
using Uri = Android.Net.Uri;

namespace SmartApp.View.Droid.Services.Settings
{
    /// <summary>
    /// The app's settings as the phone keeps them: its page in the phone's Settings app (where the user grants the
    /// permissions refused before), and the log level the user chose in the logging menu.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        private readonly Context applicationContext;
        private readonly ISettingsService settingsService;

        public AppSettings(Context applicationContext, ISettingsService settingsService)
        {
            this.applicationContext = applicationContext;
            this.settingsService = settingsService;
            SetRuntimeLogLevel();
        }

        /// <summary>The level the app's logger writes from: a logger configured with MinimumLevel.ControlledBy(LogLevelSwitch).</summary>
        public LoggingLevelSwitch LogLevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

        public void Open()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                Uri.FromParts("package", applicationContext.PackageName, null));
            intent.AddFlags(ActivityFlags.NewTask);
            applicationContext.StartActivity(intent);
        }

        public void SetRuntimeLogLevel()
        {
            switch (settingsService.PreferredRunTimeLogLevel)
            {
                case "Verbose":
                    LogLevelSwitch.MinimumLevel = LogEventLevel.Verbose;
                    break;
                case "Debug":
                    LogLevelSwitch.MinimumLevel = LogEventLevel.Debug;
                    break;
                case "Information":
                    LogLevelSwitch.MinimumLevel = LogEventLevel.Information;
                    break;
            }
        }
    }
}
