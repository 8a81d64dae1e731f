/*
 * Reports whether internet access is available and raises AccessChanged.
 */
using System;

namespace SmartApp.Core.Services
{
    public interface INetworkActivityService
    {
        event EventHandler AccessChanged;


        bool InternetAccessAvailable { get;  }           
    }
}
