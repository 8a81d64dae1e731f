/*
 * Extension helpers on IBLEDevice that await a target state through the device's state-change
 * event, or fetch one service by UUID; a null device gives false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using CyveZo.App.Common.Events;
using CyveZo.App.Common.Extensions;

namespace CyveZo.App.BLE.Extensions
{
    public static class IBLEDeviceExtensions
    {
        public static async Task<bool> WaitForState(this IBLEDevice device, BLEDeviceState state, CancellationToken cancellationToken = default)
        {
            if (device == null) return false;

            var tcsState = new TaskCompletionSource<bool>();
            // Cancellation completes the wait with false instead of throwing, and both
            // registrations are disposed when the wait ends.
            using (cancellationToken.Register(() => tcsState.TrySetResult(false)))
            using (WeakEventHandler.Register<DeviceStateChanged>(h => device.OnDeviceStateChanged += h, h => device.OnDeviceStateChanged -= h, OnDeviceStateChanged))
            {
                // The current state is checked once after subscribing, so a device already in the
                // target state completes at once.
                OnDeviceStateChanged(device);

                return await tcsState.Task;
            }

            void OnDeviceStateChanged(IBLEDevice d)
            {
                (d?.State == state).OnTrue(() => tcsState.TrySetResult(true));
            }
        }

        public static async Task<IBLEService> DiscoverService(this IBLEDevice device, Guid serviceUUID)
        {
            if(device == null) return null;

            var services = await device.DiscoverServices(new List<Guid>() {serviceUUID});
            // Yields null when the device reports no service with that UUID.
            return services.FirstOrDefault();
        }
    }
}
