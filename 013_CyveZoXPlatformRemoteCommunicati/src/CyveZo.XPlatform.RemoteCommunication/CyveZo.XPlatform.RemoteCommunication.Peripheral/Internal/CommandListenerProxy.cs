/*
 * Pairs a caller's original typed callback, kept as Callback so a registration can be found again,
 * with an untyped CommandListener wrapper that Dispatch awaits with a null sender, returning the
 * wrapper's response.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    using global::System;
    using global::System.Diagnostics;
    using global::System.Threading.Tasks;
    using Domain.BaseClasses;

    /// <summary>
    /// Proxy class to enable callbacks of generic type
    /// </summary>
    internal class CommandListenerProxy
    {
        [DebuggerStepThrough]
        public CommandListenerProxy(object callback, CommandListener commandListener)
        {
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
            _listener = commandListener ?? throw new ArgumentNullException(nameof(commandListener));
        }

        [DebuggerStepThrough]
        public async Task<ResponseBase> Dispatch(CommandBase command)
        {
            // The sender argument is passed as null.
            return await _listener(null, command);
        }

        private readonly CommandListener _listener;
        /// <summary>
        /// CommandListenerContainer.UnregisterListener finds the entry to remove by comparing this
        /// with Equals.
        /// </summary>
        public object Callback { get; }
    }
}
