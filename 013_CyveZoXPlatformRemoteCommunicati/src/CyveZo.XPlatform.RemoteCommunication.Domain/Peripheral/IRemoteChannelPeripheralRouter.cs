using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// The Peripheral's end of the channel: sends events and responses, and hands what arrives to its listeners.
    /// </summary>
    public interface IRemoteChannelPeripheralRouter : IDisposable
    {
        Task SendAsync(EventBase eventbase);

        Task SendAsync(ResponseBase responseBase);

        void RegisterListener(ICommandListener listener);

        void UnregisterListener(ICommandListener listener);

        void RegisterEventDispatcher(IEventDispatcher dispatcher);

        void UnregisterEventDispatcher(IEventDispatcher dispatcher);
    }
}
