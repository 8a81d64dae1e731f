/*
 * Connects a test Central to a peer over an in-memory pair of channels, where each SendAsync
 * raises the other end's DataReceived on the caller's thread. Central deserializes every packet it
 * receives into a root and copies its responses and events into two lists. Both lists are guarded
 * by one lock on _responses. RequestAsync stamps the command with a new Id, sends it inside a
 * CommandRoot, then polls every 10 ms until a response with that Id arrives or 30 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;

namespace Remote.Example
{
    /// <summary>
    /// The transport in memory: one end of a pair; what one end sends the other receives.
    /// </summary>
    public sealed class InMemoryChannel : IRemoteChannel
    {
        private InMemoryChannel _other;

        public event EventHandler<string> DataReceived;

        public static (InMemoryChannel Peripheral, InMemoryChannel Central) CreatePair()
        {
            var a = new InMemoryChannel();
            var b = new InMemoryChannel();
            a._other = b;
            b._other = a;
            return (a, b);
        }

        public Task SendAsync(string data)
        {
            // Delivery runs inside the sender's call, so the receiver's handler has finished
            // before the completed task returns. With no subscriber, the data is dropped.
            _other.DataReceived?.Invoke(_other, data);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The remote Central: sends serialized command roots and collects what comes back.
    /// </summary>
    public sealed class Central
    {
        private readonly InMemoryChannel _channel;
        private readonly RemoteCommunicationJsonSerializer _serializer = new RemoteCommunicationJsonSerializer();
        private readonly List<ResponseBase> _responses = new List<ResponseBase>();
        private readonly List<EventBase> _events = new List<EventBase>();

        public Central(InMemoryChannel channel)
        {
            _channel = channel;
            _channel.DataReceived += (sender, data) =>
            {
                var root = _serializer.Deserialize(data);
                // The lock on _responses also guards _events, and every reader in Events and
                // WaitForAsync takes the same lock.
                lock (_responses)
                {
                    _responses.AddRange(root.Responses);
                    _events.AddRange(root.Events);
                }
            };
        }

        public List<T> Events<T>() where T : EventBase
        {
            lock (_responses) return _events.OfType<T>().ToList();
        }

        public Task SendRawAsync(string packet) => _channel.SendAsync(packet);

        public async Task<ResponseBase> RequestAsync(CommandBase command)
        {
            // A fresh Id overwrites any Id the caller set, so the response can be matched by it
            // below.
            command.Id = Guid.NewGuid();
            await _channel.SendAsync(_serializer.Serialize(new CommandRoot { Commands = new[] { command }, Origin = CommandOrigin.Central }));
            // Because delivery is synchronous, a reply sent from the peer's handler may already be
            // in the list when waiting starts.
            return await WaitForResponseAsync(command.Id);
        }

        public Task<ResponseBase> WaitForResponseAsync(Guid id) =>
            WaitForAsync(() => _responses.FirstOrDefault(r => r.Id == id), $"response {id}");

        public Task<T> WaitForEventAsync<T>(Func<T, bool> match = null) where T : EventBase =>
            WaitForAsync(() => _events.OfType<T>().FirstOrDefault(e => match == null || match(e)), typeof(T).Name);

        private async Task<T> WaitForAsync<T>(Func<T> find, string what, int seconds = 30) where T : class
        {
            // With the default 30 seconds, the loop checks roughly 3000 times, about every 10 ms,
            // before throwing a TimeoutException that names what was awaited.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                T found;
                lock (_responses) found = find();
                if (found != null)
                    return found;
                await Task.Delay(10);
            }
            throw new TimeoutException($"No {what} from the peripheral");
        }
    }
}
