/*
 * Declares the contract for a remote channel that listens on, or connects to, an IP address and
 * port (8080 by default). It tracks a three-state connection, raises events on state changes and
 * incoming data, and sends named commands with an optional byte payload.
 */
using System.Threading.Tasks;

namespace BLE.Remote
{
    public delegate void ManagerStateChanged(ManagerState state);

    public enum ManagerState
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }

    public delegate void BLEManagerConnected();
    public delegate void BLEManagerDisconnected();
    public delegate void BLEManagerData(string command, byte[] data);

    public interface IBLERemoteChannel
    {
        ManagerState State {get;}

        event BLE.Remote.ManagerStateChanged OnManagerStateChanged;
        event BLE.Remote.BLEManagerData OnData;

        void StartListening(string ip, int port = 8080);
        void StopListening();

        Task Connect(string ip, int port = 8080);
        void Disconnect();

        void SendCommand(string command, byte[] payload = null);
    }
}
