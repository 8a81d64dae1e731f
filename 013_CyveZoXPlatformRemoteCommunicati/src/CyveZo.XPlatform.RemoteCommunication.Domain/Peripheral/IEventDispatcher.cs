using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// Hands each event from the Central to the listener registered for its type.
    /// </summary>
    public interface IEventDispatcher
    {
        Task DispatchEvent(EventBase eventObject);

        void RegisterEventListener<T>(EventListener<T> callback) where T : EventBase;

        void UnregisterEventListener<T>(EventListener<T> callback) where T : EventBase;
    }
}
