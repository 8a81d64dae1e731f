// Stand-in for Android.Bluetooth's adapter and manager (Mono.Android): the phone's Bluetooth, which reaches the
// simulated instruments in range (Simulation). Its callbacks come on its own thread, one at a time, in order.
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Simulation;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionConnectionStateChanged = "android.bluetooth.adapter.action.CONNECTION_STATE_CHANGED";

        internal static readonly Looper Stack = new Looper("bluetooth");
        private readonly BluetoothLeScanner _scanner = new BluetoothLeScanner();
        internal readonly Dictionary<string, Bond> Bonds = new Dictionary<string, Bond>();
        internal readonly List<BluetoothGatt> Gatts = new List<BluetoothGatt>();

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; private set; } = State.On;

        public BluetoothLeScanner BluetoothLeScanner => State == State.On ? _scanner : null;

        /// <summary>
        /// Any string is accepted here and upper-cased by BluetoothDevice, whereas Android's
        /// GetRemoteDevice throws an IllegalArgumentException for an address that is not a valid
        /// upper-case MAC address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);

        public bool Enable() => SetState(State.On);

        public bool Disable() => SetState(State.Off);

        private bool SetState(State state)
        {
            if (State == state)
            {
                return false;
            }
            State = state;
            foreach (var gatt in OpenGatts())
            {
                if (state == State.Off)
                {
                    gatt.LinkLost(GattStatus.Success);
                }
                else if (gatt.Waiting)
                {
                    gatt.Connect();
                }
            }
            // This broadcast carries no extras, whereas Android's state-change broadcast holds the
            // new and the previous state; the state also jumps straight between On and Off, with
            // no turning-on or turning-off step.
            Context.Broadcast(new Intent(ActionStateChanged));
            return true;
        }

        internal List<BluetoothGatt> OpenGatts()
        {
            lock (Gatts)
            {
                return Gatts.Where(g => !g.Closed).ToList();
            }
        }

        internal ProfileState ConnectionState(string address)
        {
            var states = OpenGatts().Where(g => g.Device.Address == address).Select(g => g.ConnectionState).ToList();
            return states.Contains(ProfileState.Connected) ? ProfileState.Connected
                : states.Contains(ProfileState.Connecting) ? ProfileState.Connecting : ProfileState.Disconnected;
        }

        /// <summary>Gatts waiting to connect automatically connect when their instrument comes in range.</summary>
        internal void InstrumentAppeared(SimulatedInstrument instrument)
        {
            foreach (var gatt in OpenGatts().Where(g => g.Device.Address == instrument.Address && g.Waiting))
            {
                gatt.Connect();
            }
        }
    }

    /// <summary>The Bluetooth of one app: the devices it lists are those the app's own GATT connections reach.</summary>
    public sealed class BluetoothManager : Java.Lang.Object
    {
        private readonly Context _context;

        internal BluetoothManager(Context context)
        {
            _context = context;
        }

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) => Adapter.ConnectionState(device.Address);

        public IList<BluetoothDevice> GetDevicesMatchingConnectionStates(ProfileType profile, int[] states)
        {
            return Adapter.OpenGatts().Where(g => g.Context == _context).Select(g => g.Device.Address).Distinct()
                .Where(address => states.Contains((int)Adapter.ConnectionState(address)))
                .Select(address => new BluetoothDevice(address)).ToList();
        }
    }
}
