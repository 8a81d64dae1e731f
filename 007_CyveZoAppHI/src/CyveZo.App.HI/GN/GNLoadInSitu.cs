/*
 * Switches the device between the in-situ and normal apps by writing two-byte commands and, for
 * start and stop, waiting for the next change notification to confirm. A reply other than the
 * expected two bytes throws BLEDeviceException; InterruptInSitu sends the stop bytes without
 * waiting.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;
using BLE;

namespace CyveZo.App.HI.GN
{
    public class GNLoadInSitu : PlatformProperty
    {
        public GNLoadInSitu() { }
     
        public async Task StartInSituApp()
        {
            var res = new TaskCompletionSource<bool>();
            PropertyChanged eventHandler = delegate (IHIProperty p)
            {
                var data = p.Data;
                // Only the first notification counts; TrySetResult ignores later ones.
                res.TrySetResult(data.Length == 2 && data[0] == 0x0F && data[1] == 0x80);
            };
            // The handler is attached before the write so a fast reply is not missed, and removed
            // in finally even when the write or check throws.
            OnPropertyChanged += eventHandler;
            try
            {
                await Write(new byte[]{1, 0});
                if (!await res.Task)
                    throw new BLEDeviceException(platform.Device, "Could not load insitu app");
            }
            finally
            {
                OnPropertyChanged -= eventHandler;
            }
        }

        public Task InterruptInSitu()
        {
            return Write(new byte[]{0, 0});
        }
        
        public async Task StopInSituApp()
        {
            var res = new TaskCompletionSource<bool>();
            PropertyChanged eventHandler = delegate (IHIProperty p)
            {
                var data = p.Data;
                res.TrySetResult(data.Length == 2 && data[0] == 0 && data[1] == 0x80);
            };
            OnPropertyChanged += eventHandler;
            try
            {
                await Write(new byte[]{0, 0});
                if (!await res.Task)
                    throw new BLEDeviceException(platform.Device, "Could not load normal app");
            }
            finally
            {
                OnPropertyChanged -= eventHandler;
            }
        }
    }
}
