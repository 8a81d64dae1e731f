using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// Handles a command of type <typeparamref name="T"/> and returns its response.
    /// </summary>
    public delegate Task<ResponseBase> CommandListener<in T>(T command) where T : CommandBase;
}
