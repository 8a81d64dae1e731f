/*
 * Declares the listener delegate shapes: command listeners return a response, event listeners
 * return none.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Internal
{
    internal delegate Task<ResponseBase> CommandListener(object sender, object args);
    internal delegate Task EventListener(object sender, object args);
}
