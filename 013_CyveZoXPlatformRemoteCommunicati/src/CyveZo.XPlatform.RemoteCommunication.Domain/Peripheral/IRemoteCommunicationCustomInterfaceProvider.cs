using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Peripheral
{
    /// <summary>
    /// Gives the custom interfaces an owner exposes, by type.
    /// </summary>
    public interface IRemoteCommunicationCustomInterfaceProvider<in T>
    {
        Dictionary<Type, object> GetInterfaces(T owner);
    }
}
