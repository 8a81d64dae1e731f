using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.Client;
using Callano.Bas.Analytics.Apis.Core.Enumerations;
using Callano.Bas.Analytics.Apis.Core.Interfaces;
using Callano.Bas.Analytics.Apis.DTOs;
using Callano.Bas.Analytics.Apis.DTOs.General;
using Callano.Bas.Analytics.Apis.DTOs.SmartApp;
using Callano.Bas.Analytics.Apis.Factories;
using Newtonsoft.Json.Linq;
using Stubs.Cloud;
using Xunit;

namespace SmartApp.Tests.Analytics
{
    public class AnalyticsClientTests : IDisposable
    {
        private enum Side { Left }
        private enum Coupling { Abutment }

        private readonly CloudServer server = new CloudServer();

        public AnalyticsClientTests()
        {
            // xUnit builds a new instance per test, so each test's services are created only after
            // this points the base URL at its own stub server.
            Environment.SetEnvironmentVariable(AnalyticsApi.BaseUrlSetting, server.BaseUrl);
        }

        public void Dispose()
        {
            // The variable is process-wide; clearing it keeps later tests from reaching this
            // disposed server.
            Environment.SetEnvironmentVariable(AnalyticsApi.BaseUrlSetting, null);
            server.Dispose();
        }

        private static ApplicationInformation Application(string name) => new ApplicationInformation(name, "3.2", "en", "install-1");

        private static UserInformation User => new UserInformation("phone-1", "Recipient", null);

        private static SmartAppStatistics Statistics(string locale, params ProductSpecification[] specifications) =>
            new SmartAppStatistics("recipient-1", FittingLifecycleType.Unknown, Application("SmartApp"),
                new List<ApplicationConfiguration> { new ApplicationConfiguration("Notifications", "On") },
                new List<Product> { new Product("301017123456", specifications.ToList(), true) },
                new Recipient("recipient-1", 1980, null, false, null, new RecipientConfiguration(Side.Left, Coupling.Abutment, false)),
                new SoundProcessor(new List<SoundProcessorProgram>(), new SoundProcessorSettings(new Dictionary<string, string>()),
                    new SoundProcessorInformation(new Dictionary<string, string>())),
                new List<IDataLogging>(), new Platform("Android", "14", "en", locale, "Pixel 8", "Google"), User);

        [Fact]
        public async Task Statistics_are_posted_when_valid_and_refused_with_their_messages_when_not()
        {
            var service = CallanoAnalyticsFactory.CreateAnalyticsService("key-1");
            var firmware = new ProductSpecification(ProductSpecificationType.FirmwareVersion, "1.2");

            // The error message is the assertion text, so a refused commit shows why it failed.
            Assert.True(await service.Commit(Statistics("en-US", firmware)), service.ErrorMessage);
            Assert.False(await service.Commit(Statistics("english", firmware)));

            Assert.Contains("Locale invalid", service.ErrorMessage);
            // Only the valid commit reaches the server; the invalid one is refused before any
            // request is sent.
            var request = Assert.Single(server.Requests);
            Assert.Equal(("POST", "sessions", "<QA_SUBSCRIPTION_KEY>"), (request.Method, request.Path, request.Headers[AnalyticsApi.SubscriptionKeyHeader]));
            var product = JObject.Parse(request.Body)["Products"][0];
            Assert.Equal("Baha4Attract Baha SoundProcessor", $"{product["Name"]} {product["Category"]} {product["Type"]}");
            // The serial is 12 characters, yet 64 are expected, so the raw serial must not appear
            // in the body.
            Assert.Equal(64, product["Identifier"].ToString().Length);
            // Validation state stays client-side and must not be serialized.
            Assert.Null(JObject.Parse(request.Body)["IsValid"]);
        }

        [Fact]
        public async Task Privacy_settings_are_posted_when_valid_and_refused_with_their_messages_when_not()
        {
            var service = CallanoAnalyticsFactory.CreatePrivacyService("key-1", true);

            Assert.True(await service.Commit(new PrivacySettings("recipient-1", true, null, Application("SmartApp"), User)), service.ErrorMessage);
            Assert.False(await service.Commit(new PrivacySettings("recipient-1", true, null, Application(null), User)));

            // An exact match, unlike the Contains check for statistics, so exactly this one
            // message is expected.
            Assert.Equal("Application name is required.", service.ErrorMessage);
            var request = Assert.Single(server.Requests);
            Assert.Equal(("POST", "privacy", "key-1"), (request.Method, request.Path, request.Headers[AnalyticsApi.SubscriptionKeyHeader]));
            Assert.Equal(true, JObject.Parse(request.Body)["DataCollection"]);
        }

        [Fact]
        public void Products_need_a_known_specification_and_nested_rules_are_checked()
        {
            var unknown = new ProductSpecification(ProductSpecificationType.Unknown, "1.2");

            // An empty specification list must fail on its own, before any type is checked.
            Assert.Contains("At least one specification is required", string.Join("\n", Statistics("en-US").ValidationResults));
            Assert.Contains("Unknown type is not allowed", string.Join("\n", Statistics("en-US", unknown).ValidationResults));
        }
    }
}
