using System;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;

namespace CyveZo.XPlatform.RemoteCommunication.Peripheral.Extensions
{
    /// <summary>
    /// This class contains CommandBase extensions
    /// </summary>
    public static class CommandBaseExtensions
    {
        /// <summary>
        /// This method tracer a command base object to the logger.
        /// This method is just a helper method that tracer special types that are ble and device specific
        /// </summary>
        public static void TraceCommandBaseToLogger(this CommandBase command, ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (command is DeviceCommandBase)
            {
                logger.Trace(command.ToString());
            }
            else
            {
                logger.Trace(string.Format("{0}: Id={1}", command.GetType().Name, command.Id));
            }
        }
    }
}
