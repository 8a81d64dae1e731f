using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudAgentMobile.SelfFitting;
using CyveZo.XPlatform.CloudAgentMobile.Transducer;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using Stubs.Cloud;
using Xunit;

namespace SmartApp.Tests.Cloud
{
    public class CloudAgentTests : IDisposable
    {
        private readonly CloudServer server = new CloudServer();
        private readonly HearingInstrumentDataModel right = new HearingInstrumentDataModel { HIID = "hi-r", BTAddress = "AA:01", EarSide = EarSide.Right };

        public void Dispose()
        {
            CloudAgent.OnErrorCallback = null;
            server.Dispose();
        }

        private void Connect(DateTimeOffset expiresOn)
        {
            CloudAgent.SetBaseURI(server.BaseUrl, "key-1");
            CloudAgent.SetToken(new Token { AccessToken = "access-1", RefreshToken = "refresh-1", ExpiresOn = expiresOn });
        }

        private async Task Store(string path, string json)
        {
            using (var client = new HttpClient())
            {
                (await client.PutAsync(server.BaseUrl + path, new StringContent(json))).EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public async Task Each_agent_gets_and_posts_with_the_token_and_returns_the_parsed_model()
        {
            Connect(DateTimeOffset.UtcNow.AddHours(1));

            Assert.True(await CloudAgent.UpdateFittingRatingAsync(right, null, new RemoteFineTuningRatingsModel()));
            Assert.Equal("hi-r", (await CloudAgent.GetFittingRatingAsync(right, null)).HearingInstruments.Single().HIID);
            Assert.True(await CloudAgent.SubmitAdlDataAsync("adl-package"));
            Assert.True(await RendezvousAgent.NotifyTeleAudiologyConnectionErrorsAsync(new TeleAudiologyConnectionError { SessionID = "s-1" }));
            await RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(new TeleAudiologyConnectionEvent { SessionID = "s-1", Status = TAAppConnectionStatus.Paused });
            var session = await RendezvousAgent.GetLiveAssistanceSessionStatusAsync("s-1", null, null);
            Assert.True(await TransducerAgent.SaveTransducerDetailsAsync("transducer"));
            Assert.True(await SelfFittingAgent.SubmitSelfFittingDataAsync("fitting"));

            Assert.Equal(("s-1", TAAppConnectionStatus.Paused), (session.SessionID, session.Status));
            Assert.Equal("\"adl-package\"", server.Requests.Single(r => r.Path == "ixdetor/api/adl").Body);
            Assert.Equal(8, server.Requests.Count(r => r.Headers["Authorization"] == "Bearer access-1" && r.Headers["X-GN-Subscription-Key"] == "key-1"));
            Assert.Equal("hi-r", server.Requests.Single(r => r.Method == "GET" && r.Path == "ixdetor/api/rft/ratings").Headers["RightHIID"]);
        }

        [Fact]
        public async Task An_error_status_reaches_OnErrorCallback_as_a_ServiceException()
        {
            var reported = new TaskCompletionSource<ServiceException>();
            CloudAgent.OnErrorCallback = e => reported.TrySetResult(e);
            Connect(DateTimeOffset.UtcNow.AddHours(1));

            var thrown = await Assert.ThrowsAsync<ServiceException>(() => CloudAgent.GetMyUsageDetailsAsync("usage-1", right));

            Assert.Equal(HttpStatusCode.NotFound, (await reported.Task.WaitAsync(TimeSpan.FromSeconds(5))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, thrown.StatusCode);

            Task<bool> other = null;
            HttpHelperMethods.ErrorHandler = e => other = CloudAgent.SubmitAdlDataAsync("adl-package");
            await Assert.ThrowsAsync<ServiceException>(() => CloudAgent.GetMyUsageDetailsAsync("usage-1", right));
            Assert.True(await other);
        }

        [Theory]
        [InlineData("2000-01-01T00:00:00+00:00", "Bearer access-1")]
        [InlineData("2100-01-01T00:00:00+00:00", "Bearer access-2")]
        public async Task An_expired_token_is_refreshed_only_when_the_server_time_says_so(string serverTime, string authorization)
        {
            Token changed = null;
            TokenChangedDelegate onChanged = t => changed = t;
            CloudAgent.OnTokenChanged += onChanged;
            Connect(new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero));
            await Store("ixdetor/api/dtsvc", $"\"{serverTime}\"");
            await Store("ixdetor/api/device/token", "{\"AccessToken\":\"access-2\",\"RefreshToken\":\"refresh-2\",\"ExpiresOn\":\"2200-01-01T00:00:00+00:00\"}");

            try
            {
                Assert.True(await CloudAgent.SubmitAdlDataAsync("adl-package"));
            }
            finally
            {
                CloudAgent.OnTokenChanged -= onChanged;
            }

            Assert.Equal(authorization, server.Requests.Last().Headers["Authorization"]);
            Assert.Equal(authorization == "Bearer access-2", changed?.AccessToken == "access-2");
        }

        [Fact]
        public async Task The_region_uses_the_active_service_endpoint_of_the_discovery()
        {
            await Store("discovery/country/DK", "{\"CountryCode\":\"DK\",\"ServiceEndpoints\":[" +
                $"{{\"EndpointName\":\"urn:gnos:services\",\"EndpointUrl\":\"{server.BaseUrl}old/\",\"DeprecationDate\":\"2030-01-01T00:00:00+00:00\"}}," +
                $"{{\"EndpointName\":\"urn:gnos:services\",\"EndpointUrl\":\"{server.BaseUrl}active/\",\"DeprecationDate\":null}}," +
                $"{{\"EndpointName\":\"urn:other\",\"EndpointUrl\":\"{server.BaseUrl}other/\"}}]}}");

            var endpoints = await CloudAgent.SetRegionSpecificURIAsync("DK", "key-1", discoveryURL: server.BaseUrl + "discovery/", environment: "test");
            CloudAgent.SetToken(new Token { AccessToken = "access-1", ExpiresOn = DateTimeOffset.UtcNow.AddHours(1) });
            await CloudAgent.SubmitAdlDataAsync("adl-package");

            Assert.Equal(server.BaseUrl + "active/", endpoints.ServiceEndpoints.Single().EndpointUrl);
            Assert.Equal("active/ixdetor/api/adl", server.Requests.Last().Path);
        }
    }
}
