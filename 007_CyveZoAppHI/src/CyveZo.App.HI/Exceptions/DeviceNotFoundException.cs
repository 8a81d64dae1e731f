using System;
using BLE;

namespace CyveZo.App.HI
{
    public class DeviceNotFoundException : Exception
    {
        IBLEDevice device;
        public IBLEDevice Device { get { return device; } }

        public DeviceNotFoundException(IBLEDevice device)
        {
            this.device = device;
        }
    }
}
