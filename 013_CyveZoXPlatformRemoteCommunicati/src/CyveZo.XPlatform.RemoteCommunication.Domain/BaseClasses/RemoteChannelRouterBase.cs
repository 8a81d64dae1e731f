using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// Reads and writes <see cref="CommandRoot"/>s on an <see cref="IRemoteChannel"/>. Every command received waits in the
    /// <see cref="PacketQueue"/> until a response with its id is sent; a command left without one after its packet was
    /// processed, or after <see cref="ISystemSettings.PacketQueueTimeOut"/>, is answered with an error.
    /// </summary>
    public abstract class RemoteChannelRouterBase : IDisposable
    {
        private readonly IRemoteChannel _remoteChannel;
        private readonly IRemoteCommunicationSerializer _serializer;
        private readonly ISystemSettings _settings;
        private readonly Timer _packetQueueTimer;
        private bool _disposed;

        /// <summary>
        /// Number of the last packet sent.
        /// </summary>
        protected long PacketSequenceNo = -1L;

        protected RemoteChannelRouterBase(IRemoteChannel remoteChannel, IRemoteCommunicationSerializer serializer, ISystemSettings settings, ILogger logger)
        {
            _remoteChannel = remoteChannel ?? throw new ArgumentNullException(nameof(remoteChannel));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));

            PacketQueue = new PacketQueue();
            State = RemoteCommunicationSystemState.Initializing;

            _remoteChannel.DataReceived += OnDataReceived;
            _packetQueueTimer = new Timer(_ => CheckPacketQueue(), null, settings.PacketQueueCheckFrequency, settings.PacketQueueCheckFrequency);
        }

        protected ILogger Logger { get; }

        protected PacketQueue PacketQueue { get; }

        public RemoteCommunicationSystemState State { get; protected set; }

        public virtual Task InitializeAsync()
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task BeginResetAsync()
        {
            return Task.FromResult<object>(null);
        }

        public virtual Task EndResetAsync()
        {
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Numbers the packet and writes it to the channel. Its responses take their commands out of the queue.
        /// Once the router is disposed, packets are dropped: events of devices may still come in while it shuts down.
        /// </summary>
        public async Task SendAsync(CommandRoot commandRoot)
        {
            if (_disposed || !commandRoot.Commands.Any() && !commandRoot.Responses.Any() && !commandRoot.Events.Any())
                return;

            foreach (var response in commandRoot.Responses)
                PacketQueue.Remove(response.Id);

            commandRoot.SequenceNo = Interlocked.Increment(ref PacketSequenceNo);
            await _remoteChannel.SendAsync(_serializer.Serialize(commandRoot)).ConfigureAwait(false);
        }

        /// <summary>
        /// Called with each packet read from the channel.
        /// </summary>
        protected abstract void OnCommandRootReceived(CommandRoot root);

        /// <summary>
        /// Handles the packet and sends its responses.
        /// </summary>
        protected abstract Task ProcessPacket(CommandRoot root);

        /// <summary>
        /// Queues the commands of the packet, processes it and answers every command of it that got no response.
        /// </summary>
        protected async Task ProcessRawCommandRoot(CommandRoot root)
        {
            var commands = root.Commands.ToList();
            foreach (var command in commands)
                PacketQueue.Add(command);

            try
            {
                await ProcessPacket(root).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Exception occurred while processing packet {root.SequenceNo}: {ex.Message}");
            }

            var unanswered = commands.Where(c => PacketQueue.Remove(c.Id)).ToList();
            if (unanswered.Any())
                await SendErrorResponses(unanswered, ResponseErrors.Unknown, "No response to command").ConfigureAwait(false);
        }

        protected void LogPerformance(CommandBase command, Guid id, TimeSpan elapsed)
        {
            Logger.Debug($"Command {command.CommandType.Name} with id {id} handled in {elapsed.TotalMilliseconds:0} ms");
        }

        private void OnDataReceived(object sender, string data)
        {
            CommandRoot root;
            try
            {
                root = _serializer.Deserialize(data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Unable to read packet: {ex.Message}");
                return;
            }

            if (Logger.IsTraceEnabled)
                Logger.Trace($"Received packet:{Environment.NewLine}{_serializer.Serialize(root, _settings.SerializerFormatIndented)}");

            OnCommandRootReceived(root);
        }

        private async void CheckPacketQueue()
        {
            var expired = PacketQueue.RemoveExpired(_settings.PacketQueueTimeOut);
            if (expired.Any())
                await SendErrorResponses(expired, ResponseErrors.InternalServerError, $"No response within {_settings.PacketQueueTimeOut} to command").ConfigureAwait(false);
        }

        private async Task SendErrorResponses(IEnumerable<CommandBase> commands, ResponseErrors error, string text)
        {
            var responses = commands.Select(c =>
            {
                Logger.Error($"{text} {c.CommandType.Name} with id {c.Id}");
                return new ResponseBase(error, $"{text} {c.CommandType.Name} with id {c.Id}") { Id = c.Id };
            }).ToArray();

            try
            {
                await SendAsync(new CommandRoot { Responses = responses, Origin = CommandOrigin.Peripheral }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Unable to send error responses: {ex.Message}");
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _remoteChannel.DataReceived -= OnDataReceived;
            _packetQueueTimer.Dispose();
            _disposed = true;
        }
    }
}
