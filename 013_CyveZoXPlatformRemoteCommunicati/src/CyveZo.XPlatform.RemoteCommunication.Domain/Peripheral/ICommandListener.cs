/*
 * A listener takes one command and returns, asynchronously, any number of responses to it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    public interface ICommandListener
    {
        Task<IEnumerable<ResponseBase>> ProcessCommandAsync(CommandBase command);
    }
}
