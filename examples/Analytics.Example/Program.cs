/*
 * Picks the analytics server address from an environment variable. If the variable is not set, it
 * starts a local CloudServer and writes that server's address into the variable. It then builds
 * one statistics record and privacy settings, commits them through factory-created services, and
 * prints each result with the service's ErrorMessage. Finally, it reads back the server's sessions
 * and privacy resources over HTTP and disposes the server only if it started one here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.Client;
using Callano.Bas.Analytics.Apis.Core.Enumerations;
using Callano.Bas.Analytics.Apis.Core.Interfaces;
using Callano.Bas.Analytics.Apis.DTOs;
using Callano.Bas.Analytics.Apis.DTOs.General;
using Callano.Bas.Analytics.Apis.DTOs.SmartApp;
using Callano.Bas.Analytics.Apis.Factories;
using Stubs.Cloud;

namespace Analytics.Example
{
    /// <summary>
    /// Commits usage statistics and privacy settings, then prints what the server stored.
    /// The server is the one CALLANO_ANALYTICS_API_URL names, or else the stand-in started here.
    /// </summary>
    public static class Program
    {
        private enum Side { Left }
        private enum Coupling { Abutment }

        public static async Task Main()
        {
            // A server is created only when the variable is unset; when an address is already
            // given, server stays null and every later server?. call is skipped.
            var server = Environment.GetEnvironmentVariable(AnalyticsApi.BaseUrlSetting) == null ? new CloudServer() : null;
            if (server != null)
            {
                // Set in this process's environment, so the lookup below and anything else that
                // reads the same variable later in this process sees the started server's address.
                Environment.SetEnvironmentVariable(AnalyticsApi.BaseUrlSetting, server.BaseUrl);
            }
            // Read again after the possible set, so both paths reach the same value: either the
            // given address or the started server's.
            var baseUrl = Environment.GetEnvironmentVariable(AnalyticsApi.BaseUrlSetting);
            Console.WriteLine($"Analytics server: {baseUrl}");

            var application = new ApplicationInformation(ApplicationName.SmartApp, "3.2", CultureInfo.GetCultureInfo("en"), null, "installation-1");
            var user = new UserInformation("phone-1", "Recipient", null);
            var product = new Product("301017123456", new List<ProductSpecification> { new ProductSpecification(ProductSpecificationType.FirmwareVersion, "1.2") }, true);
            var statistics = new SmartAppStatistics("recipient-1", FittingLifecycleType.Unknown, application,
                new List<ApplicationConfiguration> { new ApplicationConfiguration("Notifications", "On") },
                new List<Product> { product },
                new Recipient("recipient-1", 1980, null, false, null, new RecipientConfiguration(Side.Left, Coupling.Abutment, false)),
                new SoundProcessor(new List<SoundProcessorProgram> { new SoundProcessorProgram("Everyday", new Dictionary<string, string> { ["Volume"] = "3" }) },
                    new SoundProcessorSettings(new Dictionary<string, string>()), new SoundProcessorInformation(new Dictionary<string, string>())),
                new List<IDataLogging>(), new Platform("Android", "14", "en", "en-US", "Pixel 8", "Google"), user);

            var analytics = CallanoAnalyticsFactory.CreateAnalyticsService("subscription-key");
            // ErrorMessage is read after the awaited Commit finishes, so it belongs to this
            // commit.
            Console.WriteLine($"Commit statistics: {await analytics.Commit(statistics)} {analytics.ErrorMessage}");
            var privacy = CallanoAnalyticsFactory.CreatePrivacyService("subscription-key");
            Console.WriteLine($"Commit privacy settings: {await privacy.Commit(new PrivacySettings("recipient-1", true, false, application, user))} {privacy.ErrorMessage}");
            // Built with a null first argument and a culture passed as a string, and committed
            // through the same privacy service, so the printed result and ErrorMessage show how
            // Commit handles these settings.
            var invalid = new PrivacySettings("recipient-1", true, false, new ApplicationInformation(null, "3.2", "en", null), user);
            Console.WriteLine($"Commit invalid privacy settings: {await privacy.Commit(invalid)} {privacy.ErrorMessage}");

            using (var client = new HttpClient())
            {
                Console.WriteLine($"Stored at sessions: {await client.GetStringAsync(baseUrl.TrimEnd('/') + "/sessions")}");
                Console.WriteLine($"Stored at privacy: {await client.GetStringAsync(baseUrl.TrimEnd('/') + "/privacy")}");
            }
            // Null when the address came from the environment, so only a server started here is
            // disposed.
            server?.Dispose();
        }
    }
}
