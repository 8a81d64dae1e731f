/*
 * Adapts an Android Bluetooth socket to the IBLEL2CAPChannel interface, pairing it with its PSM
 * and handing out the socket's input and output streams as already-completed tasks.
 */
using System.IO;
using System.Threading.Tasks;

using Android.Bluetooth;


namespace BLE.Droid.Peripheral
{
    public class BLEDroidL2CapChannel : IBLEL2CAPChannel
    {
        private readonly BluetoothSocket _bluetoothSocket;

        public int PSM { get; }

        public BLEDroidL2CapChannel(int protocolServiceMultiplexId, BluetoothSocket bluetoothSocket)
        {
            _bluetoothSocket = bluetoothSocket;
            PSM = protocolServiceMultiplexId;
        }

        /// <summary>
        /// Completes at once without awaiting anything; if the socket is null, the task's result is
        /// null rather than an exception.
        /// </summary>
        public Task<Stream> OpenInputStream()
        {
            return Task.FromResult(_bluetoothSocket?.InputStream);
        }

        public Task<Stream> OpenOutputStream()
        {
            return Task.FromResult(_bluetoothSocket?.OutputStream);
        }
    }
}
