/*
 * Supplies the regulatory page's texts: a reference line with article number and version, a UDI
 * block and a manufacturer block that both depend on the build date, fixed contact blocks for
 * other regions, and a back command. The version shown in these texts comes from one helper that
 * joins the settings version with the build number. EnableLoggingMenu sends the same message type
 * that the flyout menu's logging handler takes.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using SmartApp.Core;
using SmartApp.Core.Interfaces;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;
using SmartApp.Core.Messages;
using MvvmCross;
using Xamarin.Forms;

namespace SmartApp.ViewModel.InApp.About
{
    /// <summary>
    /// Display information about regulatory on a separate page.
    /// </summary>
    public class RegulatoryViewModel : ViewModelBase
    {
        private readonly ISettingsService settingsService;
        private readonly IEnvironmentConfigurationService environmentConfigurationService;
        private readonly IFeatureConfiguration featureConfiguration;
        private ICommand navigationBackCommand;

        /// <summary>
        /// Resolves the settings, environment and feature services from the MvvmCross container
        /// when the view model is constructed.
        /// </summary>
        public RegulatoryViewModel()
        {
            ScreenName = ScreenNameType.AboutRegulatoryView;
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            environmentConfigurationService = Mvx.IoCProvider.Resolve<IEnvironmentConfigurationService>();
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
        }

        public string HeaderText => TextSource.GetText("GUI.About.RegulatoryTitle");

        public ICommand NavigationBackCommand => navigationBackCommand ??= new Command(async () =>
        {
            await CloseRequested();
        });

        /// <summary>
        /// The China release only adds "(China)" after the app name; the article number and version
        /// line are the same in both branches.
        /// </summary>
        public string RefText => settingsService.IsReleaseVersionToChina
            ? $"{featureConfiguration.ApplicationArticleNumber} Baha\u00A0Smart App (China)\nVersion: {GetFormattedApplicationVersion()}"
            : $"{featureConfiguration.ApplicationArticleNumber} Baha\u00A0Smart App\nVersion: {GetFormattedApplicationVersion()}";

        /// <summary>
        /// Empty when no build date is known; otherwise builds a multi-line string with (01), (11)
        /// and (8012) prefixes, putting the build date in invariant yyMMdd form after (11).
        /// </summary>
        public string RefUdiText
        {
            get
            {
                if (!settingsService.ApplicationBuildDate.HasValue)
                {
                    return string.Empty;
                }

                string formattedDate = settingsService.ApplicationBuildDate.Value.ToString("yyMMdd", CultureInfo.InvariantCulture);
                return $"UDI:\n(01){featureConfiguration.ApplicationUdiNumber}\n(11){formattedDate}\n(8012){GetFormattedApplicationVersion()}";
            }
        }

        public string ManufacturerTextTitle => "Callano Bone Anchored Solutions AB,";

        public string CallanoAgTitle => "Callano AG,";

        public string CallanoAgBlock => "Sample Street 1, 1000 Sampletown, Switzerland\nTel: +00 00 000 0000";

        public string UkResponsiblePersonTitle => "UK Responsible Person: Callano Europe Ltd,";

        public string UkResponsiblePersonBlock => "1 Sample Road, Sample Business Park,\nSampletown, Sampleshire, AB1 2CD, United Kingdom\nTel: +00 0000 00 0000";

        public string TrCallanoMedicalDevicesTitle => "Callano Tıbbi Cihazlar ve Sağlık Hizmetleri Ltd. Sti.,";

        public string TrCallanoMedicalDevicesBlock => "Sample Mah, Sample Sok, Sample\nPlaza No:1 Kat:1 Daire: 1, 00000,\nSampletown, Türkiye\nTel: +00 000 000 00 00";

        /// <summary>
        /// Like RefUdiText, this is empty without a build date; otherwise the fixed text ends with
        /// the date in invariant yyyy-MM-dd form.
        /// </summary>
        public string ManufacturerTextBlock
        {
            get
            {
                if (!settingsService.ApplicationBuildDate.HasValue)
                {
                    return string.Empty;
                }

                string formattedDate = settingsService.ApplicationBuildDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                return $"Sample Street 1, 000 00 Sampletown, Sweden\nTel +00 00 000 00 00\n{formattedDate}";
            }
        }

        public string MDSymbolText => "Medical device";

        /// <summary>
        /// Sends the message only when the environment configuration enables logging; otherwise it
        /// does nothing.
        /// </summary>
        public void EnableLoggingMenu()
        {
            if (environmentConfigurationService.LoggingEnabled)
            {
                MessagingCenter.Send(new ActivateLoggingMenuMessage(), nameof(ActivateLoggingMenuMessage));
            }
        }

        private string GetFormattedApplicationVersion()
        {
            string formattedVersion = "Unknown";
            string[] versionAndBuildString = settingsService.ApplicationVersion.Split('.');
            if (versionAndBuildString.Length == 3)
            {
                formattedVersion = $"{versionAndBuildString[0]}.{versionAndBuildString[1]}.{settingsService.ApplicationBuildNumber}.{versionAndBuildString[2]}";
            }

            return formattedVersion;
        }
    }
}
