using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    /// <summary>
    /// Handles an event of type <typeparamref name="T"/> sent by the other side.
    /// </summary>
    public delegate Task EventListener<in T>(T evt) where T : EventBase;
}
