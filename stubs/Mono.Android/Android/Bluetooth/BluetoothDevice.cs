// Stand-in for Android.Bluetooth.BluetoothDevice (Mono.Android): a remote device by its address; what it answers
// comes from the simulated instrument with that address while it is in range.
using System.Threading.Tasks;
using Android.Content;
using Simulation;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address)
        {
            Address = address.ToUpperInvariant();
        }

        public string Address { get; }

        public string Name => SimulatedInstrument.Find(Address)?.Name;

        public Bond BondState
        {
            get
            {
                lock (Adapter.Bonds)
                {
                    return Adapter.Bonds.TryGetValue(Address, out var bond) ? bond : Bond.None;
                }
            }
        }

        private static BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        /// <summary>Bonds with the instrument if it is in range: Bonding, then Bonded, each broadcast.</summary>
        public bool CreateBond()
        {
            var instrument = SimulatedInstrument.Find(Address);
            if (instrument == null || Adapter.State != State.On)
            {
                return false;
            }
            SetBondState(Bond.Bonding);
            Task.Delay(50).ContinueWith(_ => BluetoothAdapter.Stack.Post(() =>
                SetBondState(SimulatedInstrument.Find(Address)?.AcceptBond() == true ? Bond.Bonded : Bond.None)));
            return true;
        }

        private void SetBondState(Bond bond)
        {
            lock (Adapter.Bonds)
            {
                Adapter.Bonds[Address] = bond;
            }
            Context.Broadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, new BluetoothDevice(Address)));
        }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            return ConnectGatt(context, autoConnect, callback, BluetoothTransports.Le);
        }

        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            var gatt = new BluetoothGatt(context, this, callback, autoConnect);
            lock (Adapter.Gatts)
            {
                Adapter.Gatts.Add(gatt);
            }
            gatt.Connect();
            return gatt;
        }

        /// <summary>The phone has not fetched the device's services (no SDP record): null, as Android answers then.</summary>
        public Android.OS.ParcelUuid[] GetUuids() => null;

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();

        public override string ToString() => Address;
    }
}
