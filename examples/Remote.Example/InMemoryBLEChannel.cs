using System.Threading.Tasks;
using BLE.Remote;

namespace Remote.Example
{
    /// <summary>
    /// The remote BLE transport in memory: one end of a pair; what one end sends reaches the other, in order, on another thread.
    /// </summary>
    public sealed class InMemoryBLEChannel : IBLERemoteChannel
    {
        private Task _delivered = Task.CompletedTask;
        private InMemoryBLEChannel _other;

        public ManagerState State => ManagerState.CONNECTED;
        public event ManagerStateChanged OnManagerStateChanged;
        public event BLEManagerData OnData;

        public static (InMemoryBLEChannel Client, InMemoryBLEChannel Host) CreatePair()
        {
            var a = new InMemoryBLEChannel();
            var b = new InMemoryBLEChannel();
            a._other = b;
            b._other = a;
            return (a, b);
        }

        public void StartListening(string ip, int port = 8080) { }
        public void StopListening() { }
        public Task Connect(string ip, int port = 8080) => Task.CompletedTask;
        public void Disconnect() { }

        public void SendCommand(string command, byte[] payload = null)
        {
            lock (this)
            {
                _delivered = _delivered.ContinueWith(_ => _other.OnData?.Invoke(command, payload));
            }
        }
    }
}
