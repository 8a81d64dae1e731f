using System.Threading;
using System.Threading.Tasks;
using BLE;

namespace CyveZo.App.HI
{
    internal class DelayWait
    {        
        internal EventWaitHandle Handle { get; } = new EventWaitHandle(false, EventResetMode.ManualReset);
        bool interrupted;
        IBLEDevice device;

        public DelayWait(IBLEDevice device) {
            this.device = device;
        }

        internal async Task Delay(int delay) {
            interrupted = false;
            Handle.Reset();
            await Task.Run(() => {
                Handle.WaitOne(delay);
            });

            if (interrupted)
                throw new BLEDeviceDisconnectedException(device);
        }

        internal void Continue() {            
            Handle.Set();
        }

        internal void Interrupt() {
            interrupted = true;
            Handle.Set();
        }

    }
}
