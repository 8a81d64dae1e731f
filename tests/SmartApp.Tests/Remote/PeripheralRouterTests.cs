using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;
using CyveZo.XPlatform.RemoteCommunication.Peripheral;
using Remote.Example;
using Xunit;

namespace SmartApp.Tests.Remote
{
    /// <summary>
    /// The peripheral's own commands, before any BLE manager is hooked up.
    /// </summary>
    public class PeripheralRouterTests
    {
        [Fact]
        public async Task PeripheralAnnouncesItselfAndAnswersSystemCommands()
        {
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            // No BLE manager is given, so only the peripheral's own commands can succeed.
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new NullLoggerFactory());

            // Initialising sends the event below; its identification begins with the peripheral's
            // assembly name.
            await peripheral.InitializeAsync();
            var initialized = await central.WaitForEventAsync<PeripheralInitializedEvent>();
            Assert.StartsWith("AssemblyName=CyveZo.XPlatform.RemoteCommunication.Peripheral;", initialized.Identification);

            var versions = (GetSupportedProtocolVersionsResponse)await central.RequestAsync(
                new GetSupportedProtocolVersionsCommand { Versions = new ProtocolVersionInfo(1, 9) });
            Assert.Equal(ResponseErrors.NoError, versions.Error);
            Assert.Equal(SupportedProtocolVersion.ProtocolVersion.MaximumVersion, versions.Versions.MaximumVersion);

            Assert.IsType<ResetSystemResponse>(await central.RequestAsync(new ResetSystemCommand()));
        }

        [Fact]
        public async Task EveryCommandGetsAnAnswerEvenWhenNothingHandlesIt()
        {
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new NullLoggerFactory());

            // A packet that is no JSON is dropped; the router goes on.
            await central.SendRawAsync("{ not json");

            // A command type the peripheral does not know.
            var unknownId = Guid.NewGuid();
            // Written raw because the type has no command class. The response still carries the
            // Id, which is how the wait below finds it.
            await central.SendRawAsync($"{{\"Origin\":\"Central\",\"Commands\":[{{\"Type\":\"LaunchCommand\",\"Id\":\"{unknownId}\"}}]}}");
            var unknown = await central.WaitForResponseAsync(unknownId);
            Assert.Equal(ResponseErrors.Unknown, unknown.Error);
            // The message names the type that was refused.
            Assert.Contains("LaunchCommand", unknown.ErrorMessage);

            // A known command for a device nobody found.
            var connect = await central.RequestAsync(new ConnectCommand { DeviceId = Guid.NewGuid() });
            // Without any BLE manager, a known command for an unknown device still gets an error
            // answer.
            Assert.NotEqual(ResponseErrors.NoError, connect.Error);
        }

        [Fact]
        public async Task CommandLeftWithoutResponseTimesOut()
        {
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            var settings = new PeripheralSettings(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(300), false);
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new NullLoggerFactory(), new CyveZo.XPlatform.RemoteCommunication.Domain.JSON.RemoteCommunicationJsonSerializer(), settings);
            // This task never completes, so the only answer can come from the peripheral's
            // timeout.
            peripheral.CommandDispatcher.RegisterListener<StopScanCommand>(_ => new TaskCompletionSource<ResponseBase>().Task);

            var response = await central.RequestAsync(new StopScanCommand());

            // A timeout is reported as InternalServerError.
            Assert.Equal(ResponseErrors.InternalServerError, response.Error);
        }

        [Fact]
        public async Task RemoteLoggingSendsOnlyMatchingLoggersAtTheirLevel()
        {
            var (peripheralEnd, centralEnd) = InMemoryChannel.CreatePair();
            var central = new Central(centralEnd);
            using var peripheral = new RemoteCommunicationPeripheral(peripheralEnd, new NullLoggerFactory());

            await central.RequestAsync(new ConfigureRemoteLoggingCommand
            {
                RemoteLoggingParameters = new[] { new RemoteLoggingParameter { LoggerNameFilter = "Command*", LogLevel = LogLevel.Warn } }
            });
            // A connect to an unknown device makes CommandDispatcher log an error.
            await central.RequestAsync(new ConnectCommand { DeviceId = Guid.NewGuid() });

            // Read without waiting, so the log events must arrive before the connect response to
            // be seen.
            var logged = central.Events<MessageLoggedEvent>();
            Assert.Contains(logged, e => e.LoggerName == "CommandDispatcher" && e.LogLevel == LogLevel.Error);
            // Nothing from other loggers and nothing below Warn may come through.
            Assert.All(logged, e => Assert.Equal("CommandDispatcher", e.LoggerName));
            Assert.All(logged, e => Assert.True(e.LogLevel >= LogLevel.Warn));
        }
    }
}
