/*
 * Uses the first command-line argument as the cloud server address, or starts a local CloudServer
 * when no argument is given. It sets the error callback, the base URI and a token before any agent
 * call. It then runs fitting-rating, data, rendezvous and transducer calls in sequence, printing
 * each result. Last, it calls GetMyUsageDetailsAsync inside a try block that prints a
 * ServiceException, and disposes the server only if it started one here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudAgentMobile.Transducer;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using Stubs.Cloud;

namespace Cloud.Example
{
    /// <summary>
    /// Runs a few operations of the cloud agents and prints what came back.
    /// The server is the one the first argument names, or else the stand-in started here.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var server = args.Length == 0 ? new CloudServer() : null;
            // When a server was started, args[0] is never evaluated, so no argument is needed;
            // otherwise, args[0] is present because the array was not empty.
            var baseUrl = server?.BaseUrl ?? args[0];
            Console.WriteLine($"Cloud server: {baseUrl}");

            // Registered before SetBaseURI and the agent calls, so errors raised by any of them
            // reach this callback.
            CloudAgent.OnErrorCallback = e => Console.WriteLine($"OnErrorCallback: {e.StatusCode} {e.Message}");
            CloudAgent.SetBaseURI(baseUrl, "subscription-key");
            // ExpiresOn is one hour after the current UTC time.
            CloudAgent.SetToken(new Token { AccessToken = "access-token", RefreshToken = "refresh-token", ExpiresOn = DateTimeOffset.UtcNow.AddHours(1) });

            var right = new HearingInstrumentDataModel { HIID = "hi-right", BTAddress = "AA:00:00:00:00:01", LastFittedID = 7, EarSide = EarSide.Right };
            Console.WriteLine($"UpdateFittingRatingAsync: {await CloudAgent.UpdateFittingRatingAsync(right, null, new RemoteFineTuningRatingsModel())}");
            var ratings = await CloudAgent.GetFittingRatingAsync(right, null);
            // Indexing [0] requires the reply to contain at least one hearing instrument; an empty
            // list throws ArgumentOutOfRangeException here.
            Console.WriteLine($"GetFittingRatingAsync: {ratings.HearingInstruments.Count} hearing instrument(s), first {ratings.HearingInstruments[0].HIID}");
            Console.WriteLine($"SubmitAdlDataAsync: {await CloudAgent.SubmitAdlDataAsync("YWRsLXBhY2thZ2U=")}");

            var connectionEvent = new TeleAudiologyConnectionEvent { SessionID = "session-1", DeviceID = "phone-1", Status = TAAppConnectionStatus.Active, HearingInstruments = new List<HIDataModel>() };
            Console.WriteLine($"NotifyLiveAssistanceConnectionEventAsync: allowed {(await RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(connectionEvent)).IsEventAllowed}");
            var session = await RendezvousAgent.GetLiveAssistanceSessionStatusAsync("session-1", null, null);
            Console.WriteLine($"GetLiveAssistanceSessionStatusAsync: {session.SessionID} {session.Status}");
            Console.WriteLine($"SaveTransducerDetailsAsync: {await TransducerAgent.SaveTransducerDetailsAsync("transducer-payload")}");

            // A ServiceException from this call is caught and printed, so the program still
            // reaches the server's disposal. Any other exception type is not caught.
            try
            {
                await CloudAgent.GetMyUsageDetailsAsync("usage-1", right);
            }
            catch (ServiceException e)
            {
                Console.WriteLine($"GetMyUsageDetailsAsync threw: {e.StatusCode} {e.Message}");
            }
            await Task.Delay(200);
            // Null when the address came from args, so only a server started here is disposed.
            server?.Dispose();
        }
    }
}
