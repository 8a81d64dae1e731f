/*
 * Connects a remote channel to locally registered handlers on the peripheral side. Incoming
 * command roots from OnCommandRootReceived are passed to the base processing, and ProcessPacket
 * dispatches each root. Events go to every registered dispatcher, commands go to every listener,
 * and all collected responses are sent back in one CommandRoot with Peripheral origin. A shared
 * State gates dispatch: while Initializing, only PeripheralOnly messages are handled, until the
 * first message with another owner moves the state to Ready. Resetting has two steps:
 * BeginResetAsync makes incoming roots be dropped, and EndResetAsync clears the sequence counter
 * and queue and returns to Ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    internal class RemoteChannelPeripheralRouter : RemoteChannelRouterBase, IRemoteChannelPeripheralRouter
    {
        #region Private fields

        /// <summary>
        /// Listeners in registration order; every dispatched command goes to each of them, and
        /// their responses are concatenated in that order.
        /// </summary>
        private readonly List<ICommandListener> _listeners;
        /// <summary>
        /// Dispatchers in registration order; every dispatched event is passed to each of them.
        /// </summary>
        private readonly List<IEventDispatcher> _dispatchers;

        #endregion

        #region Constructor

        /// <summary>
        /// A null loggerFactory falls back to NullLoggerFactory, so the base class always receives
        /// a logger.
        /// </summary>
        public RemoteChannelPeripheralRouter(IRemoteChannel remoteChannel, ILoggerFactory loggerFactory,
            ISystemSettings settings, IRemoteCommunicationSerializer serializer)
            : base(remoteChannel, serializer, settings, (loggerFactory ?? new NullLoggerFactory()).CreateLogger("RemoteChannelPeripheralRouter"))
        {
            _listeners = new List<ICommandListener>();
            _dispatchers = new List<IEventDispatcher>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Nothing is sent and State is left unchanged when the assembly carries no file version
        /// attribute.
        /// </summary>
        public override async Task InitializeAsync()
        {
            var assembly = typeof(RemoteChannelPeripheralRouter).GetTypeInfo().Assembly;
            var fileVersionAttribute = assembly.GetCustomAttributes<AssemblyFileVersionAttribute>().SingleOrDefault();
            if (fileVersionAttribute != null)
            {
                var version = fileVersionAttribute.Version;
                var name = assembly.GetName();
                PeripheralInitializedEvent evt = new PeripheralInitializedEvent
                {
                    Identification = string.Format("AssemblyName={0};FileVersion={1},ProtocolVersion={2}", name.Name, version, Domain.System.ProtocolVersion.SupportedProtocolVersion.ProtocolVersion),
                };

                // Initializing is set before sending, so DispatchPacket handles only
                // PeripheralOnly messages until a message with another owner arrives.
                State = RemoteCommunicationSystemState.Initializing;

                try
                {
                    // This is a bit harsh if we are unable to sent this event. The question is if the 
                    // error handling in this case is supposed to be done differently.
                    await SendAsync(evt).ConfigureAwait(false);
                }
                catch
                {
                    // Any send exception is swallowed here. NotifyIfReady only promotes from
                    // Initializing, so after this only PeripheralOnly messages are dispatched.
                    State = RemoteCommunicationSystemState.Failure;
                }
            }
        }

        public override Task BeginResetAsync()
        {
            Logger.Debug("Reset begin");
            // While Resetting, OnCommandRootReceived drops whole incoming roots before any
            // processing.
            State = RemoteCommunicationSystemState.Resetting;
            return Task.FromResult<object>(null);
        }

        public override Task EndResetAsync()
        {
            // Sets the shared packet sequence counter to -1 with an atomic write and empties the
            // packet queue before traffic resumes.
            Interlocked.Exchange(ref PacketSequenceNo, -1L);
            PacketQueue.Reset();
            // Returns straight to Ready rather than Initializing, so every message owner is
            // dispatched after a reset.
            State = RemoteCommunicationSystemState.Ready;
            return Task.FromResult<object>(null);
        }

        public async Task SendAsync(EventBase eventbase)
        {
            // Logged messages are not traced, so sending each remote log entry does not add
            // another trace line.
            if (eventbase.GetType() != typeof(MessageLoggedEvent))
            {
                Logger.Trace(string.Format("SendAsync: type={0}", eventbase.GetType()));
            }

            // A single event is wrapped in its own root marked as coming from the peripheral.
            CommandRoot commandRoot = new CommandRoot
            {
                Events = new[] { eventbase },
                Origin = CommandOrigin.Peripheral
            };
            await SendAsync(commandRoot);
        }

        public async Task SendAsync(ResponseBase responseBase)
        {
            Logger.Trace(string.Format("SendAsync: type={0}, id={1}", responseBase.GetType(), responseBase.Id));

            CommandRoot commandRoot = new CommandRoot
            {
                Responses = new[] { responseBase },
                Origin = CommandOrigin.Peripheral
            };
            await SendAsync(commandRoot);
        }

        public void RegisterListener(ICommandListener listener)
        {
            // Duplicates are skipped, so one listener never receives the same command twice.
            if (_listeners.Contains(listener))
            {
                Logger.Warn("Listener already registered. Ignoring!");
                return;
            }
            _listeners.Add(listener);
        }

        public void UnregisterListener(ICommandListener listener)
        {
            // Unlike UnregisterEventDispatcher, which only warns, an unknown listener causes an
            // exception here.
            if (!_listeners.Contains(listener))
                throw new ArgumentException("Unable to find registered listener");
            _listeners.Remove(listener);
        }

        public void RegisterEventDispatcher(IEventDispatcher dispatcher)
        {
            if (_dispatchers.Contains(dispatcher))
            {
                Logger.Warn("Dispatcher already registered. Ignoring!");
                return;
            }
            _dispatchers.Add(dispatcher);
        }

        public void UnregisterEventDispatcher(IEventDispatcher dispatcher)
        {
            if (!_dispatchers.Contains(dispatcher))
            {
                Logger.Warn("Dispatcher not registered. Ignoring!");
                return;
            }
            _dispatchers.Remove(dispatcher);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Called when a packet has been received and can be dispatched.
        /// </summary>
        /// <param name="root"></param>
        protected override async void OnCommandRootReceived(CommandRoot root)
        {
            // Commands are expected to come from Central only; any other origin is logged as an error.
            if (root.Origin != CommandOrigin.Central)
                Logger.WriteLog(LogLevel.Error,
                    string.Format("Unexpected origin for command received: {0}. Expected: Central",
                        root.Origin));

            // While we are in the Resetting state we cannot expect any commands.
            // Ignore the entire command
            if (State == RemoteCommunicationSystemState.Resetting)
            {
                Logger.Warn(string.Format("State=Resetting. Ignoring command={0}", root));
                return;
            }

            // A root whose origin is not Central is only logged above and is still processed here.
            await ProcessRawCommandRoot(root);
        }

        protected override async Task ProcessPacket(CommandRoot root)
        {
            // A reply root is sent after every dispatched packet, even when no command produced a
            // response and the list is empty.
            await SendResult(await DispatchPacket(root));
        }

        #endregion

        #region Private methods

        private async Task SendResult(IList<ResponseBase> results)
        {
            CommandRoot response = new CommandRoot
            {
                Responses = results,
                Origin = CommandOrigin.Peripheral
            };
            await SendAsync(response);
        }

        private async Task<IList<ResponseBase>> DispatchPacket(CommandRoot packet)
        {
            List<ResponseBase> results = new List<ResponseBase>();

            // All events in a packet are handled before any of its commands.
            if (packet.Events.Any())
            {
                foreach (EventBase ev in packet.Events)
                {
                    // The promotion runs before the gate below, so the first message that is not
                    // PeripheralOnly is itself dispatched. For example, in Initializing an event
                    // with another owner switches State to Ready and then passes the gate.
                    NotifyIfReady(ev.EventType.MessageOwner);

                    if (State == RemoteCommunicationSystemState.Ready ||
                        ev.EventType.MessageOwner == MessageOwner.PeripheralOnly)
                    {
                        // Exceptions are caught per event, so one failing event does not stop the
                        // remaining events or the commands.
                        try
                        {
                            await DispatchEvent(ev);
                        }
                        catch(Exception ex)
                        {
                            Logger.Error(ex, "Exception occurred while handling the event " + ev.EventType.Name + " : " + ex.Message);
                        }                        
                    }
                    else
                    {
                        Logger.Warn(string.Format("Event '{0}' ignored. State: {1}, MessageOwner: {2}", ev.EventType.Name, State,
                                ev.EventType.MessageOwner));
                    }
                }
            }

            foreach (CommandBase command in packet.Commands)
            {
                NotifyIfReady(command.CommandType.MessageOwner);

                if (State == RemoteCommunicationSystemState.Ready ||
                    command.CommandType.MessageOwner == MessageOwner.PeripheralOnly)
                {
                    try
                    {
                        // The timing covers all listeners for this command. A command that throws
                        // skips LogPerformance.
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        results.AddRange(await DispatchCommand(command));
                        sw.Stop();

                        LogPerformance(command, command.Id, sw.Elapsed);
                    }
                    catch (Exception ex)
                    {
                        // A failed command contributes no responses, including those from
                        // listeners that finished before the throw, because AddRange only runs
                        // after DispatchCommand completes.
                        Logger.Error(ex, string.Format("Exception occurred while handling the command {0} with id {1}: {2}", command.CommandType.Name, command.Id, ex.Message));
                    }
                }
                else
                {
                    Logger.Warn(string.Format("Command '{0}' ignored. State: {1}, MessageOwner: {2}",
                        command.CommandType.Name, State, command.CommandType.MessageOwner));
                }
            }

            return results;
        }

        private async Task<IEnumerable<ResponseBase>> DispatchCommand(CommandBase command)
        {
            List<ResponseBase> results = new List<ResponseBase>();

            // Listeners are awaited one after another. If one throws, the later listeners do not
            // see this command.
            foreach (var listener in _listeners)
            {
                results.AddRange(await listener.ProcessCommandAsync(command));
            }
            return results;
        }

        private async Task DispatchEvent(EventBase eventBase)
        {
            // Dispatchers are awaited in sequence, and an exception stops delivery to the
            // dispatchers that remain.
            foreach (var eventDispatcher in _dispatchers)
            {
                await eventDispatcher.DispatchEvent(eventBase);
            }
        }

        private void NotifyIfReady(MessageOwner messageOwner)
        {
            // Only Initializing is promoted, so Failure and Resetting are never changed here.
            if (messageOwner != MessageOwner.PeripheralOnly && State == RemoteCommunicationSystemState.Initializing)
            {
                State = RemoteCommunicationSystemState.Ready;
            }
        }

        #endregion
    }
}
