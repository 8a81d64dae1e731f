using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;

namespace SmartApp.Core.Configuration
{
    /// <summary>
    /// The features of this app: Baha 6 sound processors (and the demo ones) with trusted connections and program
    /// locations on a map; the article and UDI numbers of the region the app is released to.
    /// </summary>
    public class FeatureConfiguration : IFeatureConfiguration
    {
        private readonly ISettingsService settingsService;

        public FeatureConfiguration(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public bool RequiresDualEqualizers => false;
        public bool SupportsTrustedConnection => true;
        public bool MapsIsEnabled => true;
        public bool GoogleAnalyticsIsEnabled => false;
        public bool ClinicAssociationIsEnabled => false;
        public bool ShouldShowOtcSection => false;
        public bool IsGranularDataLogSupported => false;

        public bool IsSoundProcessorModelSupported(SoundProcessorModel soundProcessorModel) =>
            soundProcessorModel == SoundProcessorModel.Baha6Max || soundProcessorModel == SoundProcessorModel.Demo;

        public string GetCurrentRegionVersion() => settingsService.IsReleaseVersionToChina ? "China" : "Global";

        public string ApplicationArticleNumber => settingsService.IsReleaseVersionToChina
            ? settingsService.ApplicationArticleNumberChinaVersion
            : settingsService.ApplicationArticleNumberGlobalVersion;

        public string ApplicationUdiNumber => settingsService.IsReleaseVersionToChina
            ? settingsService.ApplicationUdiNumberChinaVersion
            : settingsService.ApplicationUdiNumberGlobalVersion;
    }
}
